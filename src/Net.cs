using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System;
using System.Diagnostics;

namespace GameLibrary
{
    public static class Net
    {

        /*
        !ATTENTION!
        TCP packets are always sent in the same order (handled under the hood by the windows network code), but are more likely to get lost and re-sent than UDP packets. This ruins it for time sensitive data.
        If performance and data security are not problems, using only TCP would be cleaner and easier to code.
        */
        public const bool TCP_ONLY = true;

        public static GameObjectList LocalGameObjectList { get; private set; }
        public static void Init(NetSide netSide, ClientSendDelegate clientSendDelegate, ServerSendDelegate serverSendDelegate, ServerSendAllDelegate serverSendAllDelegate, GameObjectList localGameObjectList)
        {
            Side = netSide;
            _clientSendDelegate = clientSendDelegate;
            _serverSendDelegate = serverSendDelegate;
            _serverSendAllDelegate = serverSendAllDelegate;
            LocalGameObjectList = localGameObjectList;
        }

        #region SideCode
        public static NetSide Side { get; private set; }
        #endregion

        #region Type/Size Related

        #region Packet Builder
        public enum PacketType
        { GameObjectData, GameObjectDataD, SectorData, MethodData, Ping }

        /*
        GameObjectData: packet format: PacketType-packetNo-{ int(GameObjectType) float(X) float(Y) float(Speed) float(Rotation) long(Timestamp) }

        ClockSync: see ClockSync class
        MethodData: int type, object data
        MethodDataTypes: GlobalIDRequest. Data is the timestamp and the requesting players ID: float/long(Timestamp) int(playerID)
        */

        public enum MethodDataType
        {
            GlobalIDRequest, ClockSync, PlayerData, PlayerIDDataUDP
        }
        #endregion

        #endregion

        #region Networking
        private static ClientSendDelegate _clientSendDelegate;
        public delegate void ClientSendDelegate(Packet packet, bool noDelay);
        public static void ClientSend(Packet packet, bool noDelay)
        {
            _clientSendDelegate(packet, noDelay);
        }

        private static ServerSendDelegate _serverSendDelegate;
        private static ServerSendAllDelegate _serverSendAllDelegate;
        public delegate void ServerSendDelegate(Packet packet, int playerID, bool noDelay);
        public delegate void ServerSendAllDelegate(Packet packet, int exclude);
        public static void ServerSend(Packet packet, int playerID, bool noDelay)
        {
            _serverSendDelegate(packet, playerID, noDelay);
        }

        public static void ServerSendAll(Packet packet, int exclude)
        {
            _serverSendAllDelegate(packet, exclude);
        }

        public static bool ServerSide
        {
            get
            {
                return Side == NetSide.Server;
            }
        }

        public static bool ClientSide
        {
            get
            {
                return Side == NetSide.Client;
            }
        }

        #region GlobalTime
        public static bool TickHasOffset { get { return _tickOffset != 0; } }
        static long _tickOffset = 0;
        public static double GlobalTime { get { return (double)(Stopwatch.GetTimestamp() + _tickOffset) / Stopwatch.Frequency; } set { _tickOffset = (long)(value * Stopwatch.Frequency) - Stopwatch.GetTimestamp(); } }
        #endregion

        #endregion

        #region Camera
        public static Vector2 ClientCameraPosition = new Vector2();
        #endregion

        #region Refresh
        public delegate void RefreshGameObject(GameObject gameObject);
        public delegate void RefreshGameObjectPlayer(GameObject gameObject, Player player);
        public delegate void RefreshGameObjectIgnore(GameObject gameObject, Player ignore);
        #endregion
    }
}
