using System.Diagnostics;

namespace NetworkingLibrary
{
    /// <summary>
    /// Writes network diagnostics to the debug output, not to the console: some are logged every frame.
    /// </summary>
    public static class NetLogger
    {
        public static void Log(string message)
        {
            Debug.WriteLine(message);
        }
    }
}
