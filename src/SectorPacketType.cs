/*
 * Names two sector packet kinds: request (0) and drop (1).
 */
using NetworkingLibrary;

namespace GameLibrary
{
    public enum SectorPacketType
    {
        SectorRequest,

        SectorDrop
    }
}
