/*
 * Which end of the connection Net.Init is set up for.
 */
namespace NetworkingLibrary
{
    public enum NetSide
    {
        Client,
        Server
    }
}
