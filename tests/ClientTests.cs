/*
 * Integration tests of the client mode against a server from ServerProcess. ClientFixture lets a
 * second connection, Peer, take an id and send a junction, then starts the client and runs frames
 * until its character exists. All tests share that one client and world, so objects built by one
 * test remain for the next, and positions that a test changes are put back. The tests drive the
 * client with RunOneFrame or by calling Input directly with made-up keyboard and mouse states.
 * They check the local objects and, through Peer, the packets the server relays.
 */
using GameLibrary;
using GameLibrary.GameObjects;
using GameLibrary.GameObjects.Buildings;
using GameLibrary.GameObjects.Projectiles;
using GameLibrary.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NetworkingLibrary;
using System;
using System.Linq;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// A server, a player on it (Peer) who built a junction, then the client mode joining.
    /// </summary>
    public sealed class ClientFixture : IDisposable
    {
        public readonly ServerProcess Server = new ServerProcess();
        public readonly Peer Peer;
        public readonly int JunctionID;
        public readonly Game.Client Client;

        public ClientFixture()
        {
            Sides.Server();
            Peer = new Peer(Server);
            // Takes a single id from the server for the junction that Peer sends next.
            JunctionID = Peer.GlobalIDs(1)[0];
            Peer.Send(JunctionID, Junction.TypeID, new Vector2(-22, 0), 0, Color.Orange, 500f, 0, false);
            Peer.GlobalIDs(1); //the server has handled the junction when it answers
            Client = new Game.Client("localhost", Server.Port);
            // Up to 300 frames; if no character appears by then, the tests fail on the null
            // character instead of here.
            for (int i = 0; i < 300 && Client.Character == null; i++) Client.RunOneFrame();
        }

        public void Dispose()
        {
            // Disposes in the reverse order of creation, so the client and Peer disconnect before
            // the server goes away.
            Client.Dispose();
            Peer.Dispose();
            Server.Dispose();
        }
    }

    public class ClientTests : IClassFixture<ClientFixture>
    {
        readonly ClientFixture _fixture;
        readonly Game.Client _client;
        /// <summary>
        /// A 1/60 s step with zero total time, for tests that call Input directly.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60d));

        public ClientTests(ClientFixture fixture)
        {
            _fixture = fixture;
            _client = fixture.Client;
        }

        void Frames(int count)
        {
            for (int i = 0; i < count; i++) _client.RunOneFrame();
        }

        /// <summary>
        /// A state with the keys down, then one with none, so Input sees each key go down and then
        /// up; the next Press therefore counts as a new press again.
        /// </summary>
        void Press(params Keys[] keys)
        {
            _client.Input(new KeyboardState(keys), new MouseState(), Frame);
            _client.Input(new KeyboardState(), new MouseState(), Frame);
        }

        /// <summary>
        /// As with Press, the button is released again afterwards, so the next Click is a fresh
        /// press.
        /// </summary>
        void Click(ButtonState left, ButtonState right)
        {
            _client.Input(new KeyboardState(), new MouseState(0, 0, 0, left, ButtonState.Released, right, ButtonState.Released, ButtonState.Released), Frame);
            _client.Input(new KeyboardState(), new MouseState(), Frame);
        }

        /// <summary>
        /// Opens the build menu, picks with the keys, points at a screen position and returns the grid point under it
        /// </summary>
        Vector2 Point(int x, int y, params Keys[] keys)
        {
            Press(Keys.G);
            if (keys.Length > 0) Press(keys);
            // Moves the real pointer, since BuildMenu reads Mouse.GetState in its Update.
            Mouse.SetPosition(x, y);
            Frames(1);
            // Repeats BuildMenu's conversion with scale 4 and grid 11 but without the place
            // offset, so callers add Fabricator.PlaceOffset for a fabricator.
            Vector2 cursor = (new Vector2(x, y) - _client.Window.ClientBounds.Size.ToVector2() / 2) / 4;
            Vector2 world = Net.ClientCameraPosition + new Vector2(cursor.X, -cursor.Y);
            return new Vector2((float)Math.Round(world.X / 11), (float)Math.Round(world.Y / 11)) * 11;
        }

        static GameObject[] At(Vector2 position)
        {
            // Only live objects exactly at the position count.
            return Net.LocalGameObjectList.GameObjects.Where(g => g != null && g.IsAlive && g.Position == position).ToArray();
        }

        [Fact]
        public void JoiningShowsTheOwnCharacterAndTheWorld()
        {
            Character character = _client.Character;
            Assert.True(character.IsAlive);
            // The local character keeps living outside the sector window, as the window test below
            // relies on.
            Assert.True(character.IgnoreSectorRange);
            // Indexes without the modulo the client uses, which matches while the player id is
            // below 8.
            Assert.Equal(Game.Client.TeamColors[_client.Player.ID], character.Team);
            Assert.IsType<Junction>(Net.LocalGameObjectList.Find(_fixture.JunctionID));
            // Peer received the client's character from the server with its type id.
            Assert.Equal(Character.TypeID, _fixture.Peer.Next((int)Net.PacketType.GameObjectData, character.GlobalID).GetInt());
        }

        [Fact]
        public void KeysMoveFaceAndFireAndTheRefreshCarriesTheNewSpeed()
        {
            Character character = _client.Character;
            _client.Input(new KeyboardState(Keys.W), new MouseState(), Frame);
            // W alone gives (0, 100); the same speed must reach Peer in the refresh, after a
            // double that the test skips.
            Assert.Equal(new Vector2(0, 100), character.Speed);
            Packet refresh = _fixture.Peer.Next((int)Net.PacketType.GameObjectData, character.GlobalID, Character.TypeID);
            refresh.GetDouble();
            Assert.Equal(new Vector2(0, 100), new Vector2(refresh.GetFloat(), refresh.GetFloat()));

            _client.Input(new KeyboardState(Keys.W, Keys.LeftShift), new MouseState(), Frame);
            // Holding LeftShift with W cuts the speed to (0, 20); Right alone stops the movement
            // and turns the character to 90.
            Assert.Equal(new Vector2(0, 20), character.Speed);
            _client.Input(new KeyboardState(Keys.Right), new MouseState(), Frame);
            Assert.Equal(Vector2.Zero, character.Speed);
            Assert.Equal(90, character.Rotation);

            int projectiles = Net.LocalGameObjectList.GameObjects.Count(g => g is DamageProjectile);
            // Space, pressed and released, creates exactly one DamageProjectile.
            Press(Keys.Space);
            Assert.Equal(projectiles + 1, Net.LocalGameObjectList.GameObjects.Count(g => g is DamageProjectile));
        }

        [Fact]
        public void JunctionsConnectAndFollowTheirConnections()
        {
            // 11 units apart, one grid step: left's port 1 faces right and right's port 3 faces
            // back, which also sets their texture and rotation.
            Junction left = new Junction(_client.Character.Team, new Vector2(-110, 220), false);
            Junction right = new Junction(_client.Character.Team, new Vector2(-99, 220), false);
            Frames(3);

            Assert.Same(right, left.Connected[1]);
            Assert.Same(left, right.Connected[3]);
            Assert.Same(left.ConnectionGroup, right.ConnectionGroup);
            Assert.Equal(Junction.T1, left.Texture);
            Assert.Equal(90, left.Rotation);
            Assert.Equal(Junction.T1, right.Texture);
            Assert.Equal(270, right.Rotation);

            // 11 units below the left junction; after the frames its port 0 holds that junction.
            Collector below = new Collector(_client.Character.Team, new Vector2(-110, 209), false, 90);
            Frames(3);
            Assert.Same(left, below.Connected[0]);
            Assert.Equal(Collector.T1, below.Texture);
            Assert.Equal(0, below.Rotation);
        }

        [Fact]
        public void OnlyTheLocalCharacterLivesOutsideTheWindow()
        {
            int[] globalIDs = _fixture.Peer.GlobalIDs(2);
            // By the code's own note, global sectors are about 1000 + position / 100. For x = 5000
            // that gives 1050, outside the client window 985 to 1014, so that junction never
            // arrives; for x = -220 it gives about 998, inside the window.
            _fixture.Peer.Send(globalIDs[0], Junction.TypeID, new Vector2(5000, 0), 0, Color.Orange, 500f, 0, false);
            _fixture.Peer.Send(globalIDs[1], Junction.TypeID, new Vector2(-220, 0), 0, Color.Orange, 500f, 0, false);
            for (int i = 0; i < 300 && Net.LocalGameObjectList.Find(globalIDs[1]) == null; i++) Frames(1);
            Assert.NotNull(Net.LocalGameObjectList.Find(globalIDs[1]));
            Assert.Null(Net.LocalGameObjectList.Find(globalIDs[0]));

            Vector2 home = _client.Character.Position;
            // The local character alone stays alive at x = 5000; its position is put back for the
            // other tests.
            _client.Character.Position = new Vector2(5000, 0);
            Frames(1);
            Assert.True(_client.Character.IsAlive);
            _client.Character.Position = home;
        }

        [Fact]
        public void TheBuildMenuPlacesJunctionsAndFabricatorsUnderThePointer()
        {
            Vector2 junction = Point(100, 60);
            Click(ButtonState.Pressed, ButtonState.Released);
            Assert.IsType<Junction>(Assert.Single(At(junction)));

            Vector2 fabricator = Point(700, 400, Keys.D2) + Fabricator.PlaceOffset;
            Click(ButtonState.Pressed, ButtonState.Released);
            Building built = Assert.IsType<Fabricator>(Assert.Single(At(fabricator)));
            // A placed fabricator comes with 8 IntakeCaps connected.
            Assert.Equal(8, built.Connected.Count(c => c is IntakeCap));
        }

        [Fact]
        public void AJunctionOnAJunctionIsDoubleAndATakenSpotGetsNothing()
        {
            Vector2 spot = Point(700, 60);
            Click(ButtonState.Pressed, ButtonState.Released);
            // A second junction at the same grid point, rotated with R, turns the existing one
            // into a double junction instead of adding an object.
            Point(700, 60, Keys.R);
            Click(ButtonState.Pressed, ButtonState.Released);
            Junction junction = Assert.IsType<Junction>(Assert.Single(At(spot)));
            Assert.True(junction.IsDouble);
            Frames(3);
            Assert.Equal(90, junction.Rotation);

            Vector2 fabricator = Point(100, 400, Keys.D2) + Fabricator.PlaceOffset;
            Click(ButtonState.Pressed, ButtonState.Released);
            GameObject first = Assert.Single(At(fabricator));
            // Placing at a spot a fabricator already holds leaves that fabricator as the only
            // object there.
            Point(100, 400, Keys.D2);
            Click(ButtonState.Pressed, ButtonState.Released);
            Assert.Same(first, Assert.Single(At(fabricator)));
        }

        [Fact]
        public void FDocksAtAnIntakeCapAndGWhileDockedSwapsTheOppositeCap()
        {
            Character character = _client.Character;
            Vector2 home = character.Position;
            // One frame with W held, then a release of all keys; a speed of zero means the
            // character is docked.
            Vector2 SpeedOnW()
            {
                _client.Input(new KeyboardState(Keys.W), new MouseState(), Frame);
                Vector2 speed = character.Speed;
                Press();
                return speed;
            }
            // F with nothing to dock at leaves movement working.
            Press(Keys.F);
            Assert.Equal(new Vector2(0, 100), SpeedOnW());

            Fabricator fabricator = new Fabricator(character.Team, new Vector2(300, -300));
            Press(Keys.Right);
            character.Position = fabricator.Connected[0].Position + new Vector2(-8, 3); //facing the cap from its left
            Frames(2); //the caps move to their sector in the first
            Press(Keys.F);
            // Docking at the cap in port 0 shows 5 ammo and stops the character from moving.
            Assert.Equal(5, fabricator.Ammo);
            Assert.Equal(Vector2.Zero, SpeedOnW());

            Press(Keys.G);
            CapMenu capMenu = Assert.Single(Menu.ClientMenus.OfType<CapMenu>());
            // G opens a CapMenu on the cap opposite the docked one, port 4 of 8; Right and Left
            // step to 5 and back.
            Assert.Same(fabricator.Connected[4], capMenu.Modifying);
            Press(Keys.Right);
            Assert.Same(fabricator.Connected[5], capMenu.Modifying);
            Press(Keys.Left);
            Assert.Same(fabricator.Connected[4], capMenu.Modifying);
            GameObject opposite = capMenu.Modifying;
            Press(Keys.Escape);
            Assert.Empty(Menu.ClientMenus.OfType<CapMenu>());
            // Escape closes the menu and leaves the cap unchanged.
            Assert.Same(opposite, fabricator.Connected[4]);

            Press(Keys.G);
            Press(Keys.D2);
            Press(Keys.Enter);
            // Choosing 2 and Enter replaces the cap with a DispenserCap, kills the old one and
            // sends the new one to the server.
            DispenserCap dispenser = Assert.IsType<DispenserCap>(fabricator.Connected[4]);
            Assert.False(opposite.IsAlive);
            Assert.Equal(DispenserCap.TypeID, _fixture.Peer.Next((int)Net.PacketType.GameObjectData, dispenser.GlobalID).GetInt());

            Press(Keys.F);
            Assert.Equal(new Vector2(0, 100), SpeedOnW());

            Junction outer = new Junction(character.Team, new Vector2(400, -300), false);
            Junction inner = new Junction(character.Team, new Vector2(411, -300), false);
            character.Position = outer.Connected[3].Position + new Vector2(-5, 0);
            Frames(3);
            // Docks at the outer junction's port 3; its opposite port 1 holds the inner junction,
            // so G opens no CapMenu.
            Assert.Same(inner, outer.Connected[1]);
            Press(Keys.F);
            Assert.Equal(5, outer.Ammo);
            Press(Keys.G); //the opposite port holds a junction, not a cap
            Assert.Empty(Menu.ClientMenus.OfType<CapMenu>());
            Press(Keys.Left);
            Press(Keys.Escape);
            Press(Keys.F);
            Assert.Equal(new Vector2(0, 100), SpeedOnW());
            character.Position = home;
        }

        [Fact]
        public void ARightClickOrEscapePlacesNothing()
        {
            int count = Net.LocalGameObjectList.GameObjects.Count(g => g != null);
            Point(400, 100);
            Click(ButtonState.Released, ButtonState.Pressed);
            Point(400, 100);
            Press(Keys.Escape);
            // After Escape the menu is closed, so this click places nothing either.
            Click(ButtonState.Pressed, ButtonState.Released);
            Assert.Equal(count, Net.LocalGameObjectList.GameObjects.Count(g => g != null));
        }
    }
}
