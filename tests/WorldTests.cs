/*
 * Tests the world inside this process with no server running: saving and reloading every live
 * object, joining packets split across socket reads, and projectile damage between teams. Objects
 * register themselves in the list set up by Sides.Server as they are built, and Sides.Frames
 * advances the world in steps of 1/60 second.
 */
using GameLibrary;
using GameLibrary.GameObjects;
using GameLibrary.GameObjects.Buildings;
using GameLibrary.GameObjects.Projectiles;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GameTests
{
    public class WorldTests
    {
        [Fact]
        public void SaveAllAndLoadallGiveTheWorldBack()
        {
            GameObjectList gameObjects = Sides.Server();
            Character character = new Character(Color.Red, new Player(3, new Vector2()), new Vector2(-40, 20), false);
            Junction junction = new Junction(Color.Blue, new Vector2(0, 0), false);
            Junction doubleJunction = new Junction(Color.Blue, new Vector2(11, 0), true, 90);
            Fabricator fabricator = new Fabricator(Color.Blue, new Vector2(50, 50)) { Ammo = 7 };
            // The fabricator's third connection is a Cap when it is built. It is replaced by a
            // DispenserCap with the same rotation and offset, and the old cap is deleted, so the
            // save must keep the swap and leave the deleted cap out.
            Cap intake = (Cap)fabricator.Connected[2];
            DispenserCap dispenser = new DispenserCap(Color.Blue, intake.Rotation, fabricator, 2, intake.AttachOffset);
            fabricator.Connected[2] = dispenser;
            intake.Delete();
            DamageProjectile damage = new DamageProjectile(Color.Red, new Vector2(0, 1), new Vector2(-40, 40));
            PackageProjectile package = new PackageProjectile(Color.Blue, new Vector2(1, 0), new Vector2(80, 50));
            // Snapshot of the live objects before saving, which the loaded ones are compared
            // against.
            GameObject[] saved = gameObjects.GameObjects.Where(g => g != null && g.IsAlive).ToArray();
            string path = Path.GetTempFileName();
            // savedAt is taken before the save is written, so lag covers the whole time between
            // writing and reading.
            double savedAt = Net.GlobalTime;
            gameObjects.SaveAll(path);

            SectorGrid.ServerInit();
            gameObjects.Loadall(path);
            double lag = Net.GlobalTime - savedAt; //Receive moves objects on by their speed since the packet was written

            foreach (GameObject original in saved)
            {
                GameObject loaded = gameObjects.Find(original.GlobalID);
                // Loadall must build new objects rather than keep the originals.
                Assert.NotSame(original, loaded);
                Assert.Equal(original.GetType(), loaded.GetType());
                Assert.Equal(original.TypeID, loaded.TypeID);
                Assert.Equal(original.Speed, loaded.Speed);
                // Tolerance is one unit plus speed times lag. For example, speed (0, 1) with a lag
                // of 0.5 allows a distance of 1.5.
                Assert.True(Vector2.Distance(original.Position, loaded.Position) <= 1 + original.Speed.Length() * lag, $"{original.GetType().Name} moved");
                Assert.Equal(original.Rotation, loaded.Rotation);
                Assert.Equal(original.Team, loaded.Team);
                Assert.Equal(original.Health, loaded.Health);
            }
            Assert.Null(gameObjects.Find(intake.GlobalID));
            Assert.Equal(3, ((Character)gameObjects.Find(character.GlobalID)).Player.ID);
            Assert.False(((Junction)gameObjects.Find(junction.GlobalID)).IsDouble);
            Assert.True(((Junction)gameObjects.Find(doubleJunction.GlobalID)).IsDouble);
            Fabricator loadedFabricator = (Fabricator)gameObjects.Find(fabricator.GlobalID);
            Assert.Equal(7, loadedFabricator.Ammo);
            Assert.IsType<DispenserCap>(loadedFabricator.Connected[2]);
            Assert.Equal(dispenser.GlobalID, loadedFabricator.Connected[2].GlobalID);
            // The loaded cap must point to the loaded fabricator, so links between objects are
            // rebuilt from their IDs.
            Assert.Same(loadedFabricator, ((Cap)gameObjects.Find(dispenser.GlobalID)).AttachedTo);

            byte[] bytes = File.ReadAllBytes(path);
            // Cutting off the last five bytes must make Loadall throw instead of loading part of
            // the world.
            File.WriteAllBytes(path, bytes[..^5]);
            Assert.ThrowsAny<Exception>(() => gameObjects.Loadall(path));
        }

        [Fact]
        public void GetPacketsJoinsPacketsCutAcrossReads()
        {
            // Two packets sit back to back. The first slice is too short for any packet, the
            // second completes only the first packet, and the rest completes the second. leftover
            // carries the unfinished bytes from one call to the next.
            byte[] stream = new Packet(1, 2.5f, (byte)3).Bytes.Concat(new Packet(4d, true).Bytes).ToArray();
            byte[] leftover = new byte[0];

            Assert.Empty(Packet.GetPackets(stream[..3], ref leftover));
            Packet first = Assert.Single(Packet.GetPackets(stream[3..14], ref leftover));
            Packet second = Assert.Single(Packet.GetPackets(stream[14..], ref leftover));

            Assert.Empty(leftover);
            Assert.Equal(1, first.GetInt());
            Assert.Equal(2.5f, first.GetFloat());
            Assert.Equal(3, first.GetByte());
            Assert.Equal(4d, second.GetDouble());
            Assert.True(second.GetBool());
        }

        [Fact]
        public void ProjectilesHurtOtherTeamsOnly()
        {
            Sides.Server();
            Character character = new Character(Color.Red, new Player(0, new Vector2()), new Vector2(0, 110), false);
            DamageProjectile own = new DamageProjectile(Color.Red, new Vector2(0, 1), new Vector2(0, 90));
            // The projectile starts in the sector one row above the character's, so the hit has to
            // be found across a sector border.
            Assert.Equal(character.CurrentSector.Position - new Point(0, 1), own.CurrentSector.Position);
            // Ten frames later, the same-team projectile must still be alive and the character
            // unhurt.
            Sides.Frames(10);
            Assert.True(own.IsAlive);
            Assert.Equal(100, character.Health);

            for (int shot = 1; shot <= 5; shot++)
            {
                // Each other-team shot must die on impact and take exactly its Damage off. After
                // five shots the character is dead.
                DamageProjectile projectile = new DamageProjectile(Color.Blue, new Vector2(0, 1), new Vector2(0, 90));
                Sides.Frames(10);
                Assert.False(projectile.IsAlive);
                Assert.Equal(100 - shot * projectile.Damage, character.Health);
            }
            Assert.False(character.IsAlive);
        }
    }
}
