/*
 * Runs the program's server mode as a separate process on a free port and talks to it over TCP
 * through Peer players, checking the packets each player receives. The deletion and dispenser
 * tests also call Sides.Server, and the dispenser test reads the server's save file back into that
 * local GameObjectList. The dispenser test then interrupts the server so it saves, loads that file
 * in this process, and starts a second server from the same file to check that the saved state is
 * sent to a new player.
 */
using GameLibrary;
using GameLibrary.GameObjects;
using GameLibrary.GameObjects.Buildings;
using GameLibrary.GameObjects.Projectiles;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Linq;
using Xunit;

namespace GameTests
{
    public class ServerTests
    {
        /// <summary>
        /// Every GameObjectData packet starts with this value, so passing it to Next skips every
        /// other kind of packet.
        /// </summary>
        const int OBJECT = (int)Net.PacketType.GameObjectData;

        [Fact]
        public void PlayersGetTheirIDTheClockAndGlobalIDs()
        {
            // The first ClockSync value must fall between this reading and one taken after the
            // packet arrives.
            double before = (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency; //the server's clock, as no ClockSync has set it
            using ServerProcess server = new ServerProcess();
            using Peer peer = new Peer(server), other = new Peer(server);

            Assert.InRange(peer.Next((int)Net.PacketType.MethodData, (int)Net.MethodDataType.ClockSync).GetDouble(), before, (double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
            // Next throws away each packet it dequeues that does not match, so the ClockSync
            // packet has to arrive before PlayerData or this test times out.
            Assert.NotEqual(peer.Next((int)Net.PacketType.MethodData, (int)Net.MethodDataType.PlayerData).GetInt(),
                other.Next((int)Net.PacketType.MethodData, (int)Net.MethodDataType.PlayerData).GetInt());
            int[] globalIDs = peer.GlobalIDs(5);
            // IDs handed to one player must be distinct and must not overlap those handed to
            // another player.
            Assert.Equal(5, globalIDs.Distinct().Count());
            Assert.Empty(globalIDs.Intersect(other.GlobalIDs(5)));

            GameObjectList slots = new GameObjectList(100);
            // Two hundred thousand concurrent Assign(1) calls on one list must still give two
            // hundred thousand different IDs.
            int[] parallel = Enumerable.Range(0, 200000).AsParallel().Select(i => slots.Assign(1)[0]).ToArray();
            Assert.Equal(parallel.Length, parallel.Distinct().Count());
        }

        [Fact]
        public void DeletionsArePassedOnAndUnknownGlobalIDsRefused()
        {
            Sides.Server();
            using ServerProcess server = new ServerProcess();
            using Peer peer = new Peer(server), other = new Peer(server);
            int[] globalIDs = peer.GlobalIDs(2);

            // The trailing 0 and false are the Junction's own fields, which Peer.Send writes after
            // the common header.
            peer.Send(globalIDs[0], Junction.TypeID, new Vector2(), 0, Color.Red, 500f, 0, false);
            Assert.Equal(Junction.TypeID, other.Next(OBJECT, globalIDs[0]).GetInt());
            // A type ID of -1 is sent for the same global ID, and the other player must receive it
            // unchanged.
            peer.Send(globalIDs[0], -1, new Vector2(), 0, Color.Red, 500f, 0, false);
            Assert.Equal(-1, other.Next(OBJECT, globalIDs[0]).GetInt());

            // 100000 was never handed out by GlobalIDs. The loop reads object packets until the
            // one for globalIDs[1] arrives and fails if any of them carries 100000, so the earlier
            // packet must have been dropped.
            peer.Send(100000, Junction.TypeID, new Vector2(11, 0), 0, Color.Red, 500f, 0, false);
            peer.Send(globalIDs[1], Junction.TypeID, new Vector2(22, 0), 0, Color.Red, 500f, 0, false);
            int globalID;
            do Assert.NotEqual(100000, globalID = other.Next(OBJECT).GetInt());
            while (globalID != globalIDs[1]);
        }

        [Fact]
        public void DispensersShootPackagesIntakeCapsTakeThemInAndTheWorldIsSaved()
        {
            GameObjectList gameObjects = Sides.Server();
            using ServerProcess server = new ServerProcess();
            using Peer peer = new Peer(server), other = new Peer(server);
            int[] globalIDs = peer.GlobalIDs(4);
            int shooter = globalIDs[0], taker = globalIDs[2];
            // The fabricator at (6, 5) starts with 3 ammo and the one at (6, 71) with none. Each
            // cap's fields include its fabricator's global ID.
            peer.Send(shooter, Fabricator.TypeID, new Vector2(6, 5), 0, Color.Red, 500f, 3);
            peer.Send(globalIDs[1], DispenserCap.TypeID, new Vector2(), 0, Color.Red, 10f, 0, shooter, -6f, 11f);
            peer.Send(taker, Fabricator.TypeID, new Vector2(6, 71), 0, Color.Red, 500f, 0);
            peer.Send(globalIDs[3], IntakeCap.TypeID, new Vector2(), 180, Color.Red, 10f, 5, taker, -6f, -10f);

            foreach (Peer player in new[] { peer, other })
            {
                List<double> shots = new List<double>();
                HashSet<int> taken = new HashSet<int>();
                // Both players must see three packages fired and three distinct objects deleted. A
                // set is used so that repeated deletions of one object count once.
                while (shots.Count < 3 || taken.Count < 3)
                {
                    Packet packet = player.Next(OBJECT);
                    int globalID = packet.GetInt(), typeID = packet.GetInt();
                    if (typeID == PackageProjectile.TypeID) shots.Add(packet.GetDouble());
                    if (typeID == -1) taken.Add(globalID);
                }
                // A shorter wait keeps the check for no further packets to one second.
                player.Wait = 1000;
                Assert.Throws<TimeoutException>(() => player.Next(OBJECT)); //the ammo is spent
                for (int i = 1; i < shots.Count; i++) Assert.InRange(shots[i] - shots[i - 1], .45, 1); //every half second, timed by the ticks
            }

            // After the interrupt the server has saved, and loading the file here must show the
            // shooter emptied and the taker holding all three packages.
            server.Interrupt();
            gameObjects.Loadall(server.SavePath);
            Assert.Equal(0, ((Building)gameObjects.Find(shooter)).Ammo);
            Assert.Equal(3, ((Building)gameObjects.Find(taker)).Ammo);

            using ServerProcess again = new ServerProcess(server.SavePath);
            using Peer late = new Peer(again);
            // A second server starts from the same save, and a new player's sector request makes
            // it send the stored taker.
            late.Connection.Send(new Packet(Net.PacketType.SectorData, SectorPacketType.SectorRequest, 1, 1000, 1001));
            Packet saved = late.Next(OBJECT, taker, Fabricator.TypeID);
            // These reads skip the header as Peer.Send lays it out: one double, five floats, three
            // colour bytes and the health float. The next int is the fabricator's first own field,
            // its ammo.
            saved.GetDouble();
            for (int i = 0; i < 5; i++) saved.GetFloat();
            for (int i = 0; i < 3; i++) saved.GetByte();
            saved.GetFloat();
            Assert.Equal(3, saved.GetInt());
        }
    }
}
