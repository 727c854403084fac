/*
 * Picks the mode from the first argument: server with an optional port and save path (7777 and
 * world.sav by default), client with an optional host and port (localhost and 7777); anything else
 * prints the usage line.
 */
using System;

namespace Game
{
    public static class Program
    {
        public const int DEFAULT_PORT = 7777;

        /// <summary>
        /// game server [port] [save file]
        /// game client [host] [port]
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "server")
            {
                // A port that isn't a number makes int.Parse throw before the server starts.
                new Server(args.Length > 1 ? int.Parse(args[1]) : DEFAULT_PORT, args.Length > 2 ? args[2] : "world.sav").Run();
            }
            else if (args.Length > 0 && args[0] == "client")
            {
                using Client client = new Client(args.Length > 1 ? args[1] : "localhost", args.Length > 2 ? int.Parse(args[2]) : DEFAULT_PORT);
                client.Run();
            }
            else
            {
                Console.WriteLine("usage: Game server [port] [save file] | Game client [host] [port]");
            }
        }
    }
}
