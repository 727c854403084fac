using GameLibrary;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
    public static class Sides
    {
        /// <summary>
        /// Sets up the server side in this process, as the server mode does, with nobody to send to.
        /// </summary>
        public static GameObjectList Server()
        {
            GameObjectList gameObjects = new GameObjectList(100);
            Net.Init(NetSide.Server, null, (packet, playerID, noDelay) => { }, (packet, exclude) => { }, gameObjects);
            GameObject.Init(gameObjects, gameObject => { }, (gameObject, player) => { }, (gameObject, ignore) => { }, null);
            SectorGrid.ServerInit();
            return gameObjects;
        }

        public static void Frames(int count)
        {
            for (int i = 1; i <= count; i++)
                Game.World.Update(new GameTime(TimeSpan.FromSeconds(i / 60d), TimeSpan.FromSeconds(1 / 60d)));
        }
    }

    /// <summary>
    /// The program's server mode, run as the README says.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        public readonly int Port;
        public readonly string SavePath;
        readonly Process _process;

        public ServerProcess(string savePath = null)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            SavePath = savePath ?? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sav");
            string game = Path.Combine(AppContext.BaseDirectory, "Game.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{game}\" server {Port} \"{SavePath}\"") { RedirectStandardOutput = true });
            Assert.Contains("listening", _process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Ctrl+C, then waits for the server to save and end
        /// </summary>
        public void Interrupt()
        {
            Process.Start("kill", $"-INT {_process.Id}").WaitForExit();
            Assert.True(_process.WaitForExit(10000));
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
        }
    }

    /// <summary>
    /// A player talking the protocol over TCP.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        public readonly Connection Connection;
        public int Wait = 10000; //milliseconds that Next waits

        public Peer(ServerProcess server)
        {
            Connection = new Connection("localhost", server.Port);
        }

        /// <summary>
        /// Waits for a packet that starts with the given values and returns it, read past them
        /// </summary>
        public Packet Next(params int[] start)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (waited.ElapsedMilliseconds < Wait)
            {
                if (Connection.Received.TryDequeue(out Packet packet))
                {
                    bool match = true;
                    foreach (int value in start) match &= packet.GetInt() == value;
                    if (match) return packet;
                }
                else Thread.Sleep(5);
            }
            throw new TimeoutException("no packet starting with " + string.Join(", ", start));
        }

        public int[] GlobalIDs(int count)
        {
            Connection.Send(new Packet(Net.PacketType.MethodData, Net.MethodDataType.GlobalIDRequest, count));
            Packet answer = Next((int)Net.PacketType.MethodData, (int)Net.MethodDataType.GlobalIDRequest);
            int[] globalIDs = new int[answer.GetInt()];
            for (int i = 0; i < globalIDs.Length; i++) globalIDs[i] = answer.GetInt();
            return globalIDs;
        }

        /// <summary>
        /// Sends a GameObjectData message as GameObject.GetPacket writes it, at rest, with the type's own fields after it
        /// </summary>
        public void Send(int globalID, int typeID, Vector2 position, float rotation, Color team, float health, params object[] fields)
        {
            Packet packet = new Packet(Net.PacketType.GameObjectData, globalID, typeID, 0d, 0f, 0f, position.X, position.Y, rotation, team.R, team.G, team.B, health);
            packet.Add(fields);
            Connection.Send(packet);
        }

        public void Dispose()
        {
            Connection.Close();
        }
    }
}
