/*
 * Hosts the world for every player on one thread. Run binds the Net and GameObject layers to the
 * player connections and loads the save file if it exists. It then loops about 60 times a second:
 * it accepts new connections, handles each player's queued packets, drops players whose connection
 * has ended and updates the world. Ctrl+C ends the loop and the world is saved. Join gives each
 * connection a new id, Handle answers id and sector requests and takes in objects, and Send and
 * SendAll route packets by player id.
 */
using GameLibrary;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace Game
{
    /// <summary>
    /// The server mode: keeps the world, takes players and runs the server-side rules.
    /// </summary>
    public class Server
    {
        const double TICK = 1 / 60d; //in seconds

        readonly int _port;
        readonly string _savePath;
        readonly GameObjectList _gameObjects = new GameObjectList(100);
        /// <summary>
        /// Each player's connection; Join and Leave change it only inside the Run loop, and Send
        /// and SendAll walk it.
        /// </summary>
        readonly Dictionary<Player, Connection> _players = new Dictionary<Player, Connection>();
        /// <summary>
        /// Only ever incremented, so ids are not reused while the server runs; the first player
        /// gets 0.
        /// </summary>
        int _nextPlayerID;
        /// <summary>
        /// Volatile because the Ctrl+C handler runs on a thread other than the loop's.
        /// </summary>
        volatile bool _running = true;

        public Server(int port, string savePath)
        {
            _port = port;
            _savePath = savePath;
        }

        public void Run()
        {
            Net.Init(NetSide.Server, null, Send, SendAll, _gameObjects);
            // The three delegates send an object to everyone (-1 excludes nobody, since ids start
            // at 0), to a single player, or to everyone except one player.
            GameObject.Init(_gameObjects,
                gameObject => Net.ServerSendAll(World.Data(gameObject), -1),
                (gameObject, player) => Net.ServerSend(World.Data(gameObject), player.ID, false),
                (gameObject, ignore) => Net.ServerSendAll(World.Data(gameObject), ignore.ID),
                null);
            // A 2000x2000 grid starting at global sector (0, 0).
            SectorGrid.ServerInit();
            // Without a save file the world starts empty.
            if (File.Exists(_savePath)) _gameObjects.Loadall(_savePath);

            TcpListener listener = new TcpListener(IPAddress.Any, _port);
            listener.Start();
            // Cancelling the termination keeps the process alive, so the loop can finish and the
            // save below can run.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _running = false; };
            Console.WriteLine($"Server listening on port {_port}, world {_savePath}");

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan last = TimeSpan.Zero;
            while (_running)
            {
                while (listener.Pending()) Join(new Connection(listener.AcceptTcpClient()));
                // Loops over a copy, because Leave removes entries from _players during the loop;
                // packets that arrived before the connection ended are still handled.
                foreach (KeyValuePair<Player, Connection> player in new List<KeyValuePair<Player, Connection>>(_players))
                {
                    while (player.Value.Received.TryDequeue(out Packet packet)) Handle(player.Key, packet);
                    if (!player.Value.IsConnected) Leave(player.Key);
                }
                TimeSpan now = clock.Elapsed;
                World.Update(new GameTime(now, now - last));
                last = now;
                // Sleeps for whatever is left of the 1/60 s tick. If the work took 4 ms, (0.016667
                // - 0.004) * 1000 = 12.67 is truncated to 12 ms; a tick over budget sleeps 0.
                Thread.Sleep(Math.Max(0, (int)((TICK - (clock.Elapsed - now).TotalSeconds) * 1000)));
            }

            listener.Stop();
            _gameObjects.SaveAll(_savePath);
            Console.WriteLine($"World saved to {_savePath}");
        }

        void Join(Connection connection)
        {
            Player player = new Player(_nextPlayerID++, new Vector2());
            _players.Add(player, connection);
            // The clock is sent before the player id; the client's Handle reads both as
            // MethodData.
            connection.Send(new Packet(Net.PacketType.MethodData, Net.MethodDataType.ClockSync, Net.GlobalTime));
            connection.Send(new Packet(Net.PacketType.MethodData, Net.MethodDataType.PlayerData, player.ID));
            Console.WriteLine($"Player {player.ID} joined");
        }

        void Leave(Player player)
        {
            // Closes the socket before removing the entry; the receive thread then ends and the
            // connection is not used again.
            _players[player].Close();
            _players.Remove(player);
            Console.WriteLine($"Player {player.ID} left");
        }

        void Handle(Player player, Packet packet)
        {
            switch ((Net.PacketType)packet.GetInt())
            {
                case Net.PacketType.GameObjectData:
                    // World.Receive builds unknown objects with Activator.CreateInstance, which
                    // wraps an exception from their constructor in TargetInvocationException, so
                    // such an object is only logged and refused.
                    try
                    {
                        GameObject gameObject = World.Receive(packet);
                        // The sender is passed in so that the object is refreshed while that
                        // player is left out.
                        if (gameObject != null && gameObject.IsAlive) gameObject.RefreshIgnore(player);
                    }
                    catch (TargetInvocationException e)
                    {
                        NetLogger.Log($"Refused a GameObject of player {player.ID}: {e.InnerException?.Message}");
                    }
                    break;
                case Net.PacketType.MethodData:
                    if ((Net.MethodDataType)packet.GetInt() == Net.MethodDataType.GlobalIDRequest)
                    {
                        // Answers with the ids Assign returns, counting them again instead of
                        // trusting the requested number.
                        int[] globalIDs = _gameObjects.Assign(packet.GetInt());
                        Packet answer = new Packet(Net.PacketType.MethodData, Net.MethodDataType.GlobalIDRequest, globalIDs.Length);
                        foreach (int globalID in globalIDs) answer.Add(globalID);
                        Send(answer, player.ID, true);
                    }
                    break;
                case Net.PacketType.SectorData:
                    if ((SectorPacketType)packet.GetInt() == SectorPacketType.SectorRequest)
                    {
                        int count = packet.GetInt();
                        for (int i = 0; i < count; i++)
                        {
                            Sector sector = SectorGrid.GetSector(new Point(packet.GetInt(), packet.GetInt()));
                            // Sends every live object of each requested sector to the requesting
                            // player alone; positions outside the grid get nothing.
                            if (sector != null)
                                foreach (GameObject gameObject in sector.GameObjects)
                                    if (gameObject.IsAlive) gameObject.RefreshPlayer(player);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Linear search by id; an unknown id sends nothing, and noDelay is not used.
        /// </summary>
        void Send(Packet packet, int playerID, bool noDelay)
        {
            foreach (KeyValuePair<Player, Connection> player in _players)
                if (player.Key.ID == playerID) player.Value.Send(packet);
        }

        /// <summary>
        /// An exclude of -1 matches no player, so every connection gets the packet.
        /// </summary>
        void SendAll(Packet packet, int exclude)
        {
            foreach (KeyValuePair<Player, Connection> player in _players)
                if (player.Key.ID != exclude) player.Value.Send(packet);
        }
    }
}
