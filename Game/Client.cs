/*
 * Runs one player's game window against the server. Initialize binds the shared Net and GameObject
 * layers to one TCP connection, asks for a batch of global ids and requests the data of every
 * sector in the client's 30x30 sector window. Each Update drains the received packets and creates
 * the character once a player id and at least one global id have arrived. It then tops up the id
 * buffer, feeds input to the character and the menus, updates the world and moves the camera onto
 * the live character. Draw renders the live objects and the menus around that camera position.
 */
using GameLibrary;
using GameLibrary.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NetworkingLibrary;
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// The client mode: the game window of one player, talking to the server.
    /// </summary>
    public class Client : Microsoft.Xna.Framework.Game
    {
        const int SCALE = 4; //screen pixels per world unit
        const int GLOBAL_ID_REQUEST = 50; //global ids asked for at a time
        /// <summary>
        /// The zero vector, so the Player and the Character both start at the world origin.
        /// </summary>
        static readonly Vector2 Spawn = new Vector2();
        static readonly Point SpawnSector = new Point(1000, 1000); //global sector position of Spawn
        public static readonly Color[] TeamColors = { Color.Red, Color.DodgerBlue, Color.LimeGreen, Color.Yellow, Color.Magenta, Color.Orange, Color.Cyan, Color.White };

        readonly Connection _connection;
        /// <summary>
        /// Filled from the server's GlobalIDRequest answers and given to the GameObjectList in
        /// Initialize; its count gates character creation and the next request.
        /// </summary>
        readonly List<int> _bufferedGlobalIDs = new List<int>();
        readonly List<Menu> _menus = new List<Menu>();
        SpriteBatch _spriteBatch;
        /// <summary>
        /// True from a request until its answer arrives, so Update never has more than one request
        /// outstanding.
        /// </summary>
        bool _globalIDsRequested;
        /// <summary>
        /// The keyboard and mouse states of the previous Input call, compared with the new ones to
        /// find presses and releases.
        /// </summary>
        KeyboardState _keyboard;
        MouseState _mouse;

        public Player Player { get; private set; }
        public Character Character { get; private set; }

        public Client(string host, int port)
        {
            // The manager attaches itself to the game when it is constructed, so the reference is
            // not kept.
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            // Connects at once, before Initialize runs, and starts the receive thread, so packets
            // can queue before the first Update.
            _connection = new Connection(host, port);
        }

        protected override void Initialize()
        {
            GameObjectList gameObjects = new GameObjectList(100, _bufferedGlobalIDs);
            // The send delegate ignores noDelay; the connection already sends with Nagle's
            // algorithm switched off.
            Net.Init(NetSide.Client, (packet, noDelay) => _connection.Send(packet), null, null, gameObjects);
            // Each refresh of a local object goes out as a GameObjectData packet built by
            // World.Data, with FastRefresh passed as the noDelay flag.
            GameObject.Init(gameObjects, gameObject => Net.ClientSend(World.Data(gameObject), gameObject.FastRefresh), null, null, Content);
            Menu.ClientInit(_menus, Content, Window);
            // Builds a 30x30 grid starting at 1000 - 15 = 985 on both axes, so it covers global
            // sectors 985 to 1014.
            SectorGrid.ClientInit(SpawnSector);

            RequestGlobalIDs();
            // Layout: packet type, sector subtype, sector count, then one x,y pair per sector; for
            // 900 sectors that is 1800 ints after the count, which the server reads back in the
            // same order.
            Packet sectorRequest = new Packet(Net.PacketType.SectorData, SectorPacketType.SectorRequest, SectorGrid.Sectors.Length);
            foreach (Sector sector in SectorGrid.Sectors) sectorRequest.Add(sector.Position.X, sector.Position.Y);
            _connection.Send(sectorRequest);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Sets the flag before sending, so Update does not ask again while the answer is on its
        /// way.
        /// </summary>
        void RequestGlobalIDs()
        {
            _globalIDsRequested = true;
            _connection.Send(new Packet(Net.PacketType.MethodData, Net.MethodDataType.GlobalIDRequest, GLOBAL_ID_REQUEST));
        }

        /// <summary>
        /// Reads the packet type, then the method subtype for MethodData; any other type or subtype
        /// is left unread and ignored.
        /// </summary>
        void Handle(Packet packet)
        {
            switch ((Net.PacketType)packet.GetInt())
            {
                case Net.PacketType.GameObjectData:
                    World.Receive(packet);
                    break;
                case Net.PacketType.MethodData:
                    switch ((Net.MethodDataType)packet.GetInt())
                    {
                        case Net.MethodDataType.GlobalIDRequest:
                            int count = packet.GetInt();
                            for (int i = 0; i < count; i++) _bufferedGlobalIDs.Add(packet.GetInt());
                            // Clearing the flag only after the ids are stored lets Update send the
                            // next request once the buffer runs low again.
                            _globalIDsRequested = false;
                            break;
                        case Net.MethodDataType.ClockSync:
                            // The server sends its clock right after the connection is accepted,
                            // so the local clock starts from the server's time.
                            Net.GlobalTime = packet.GetDouble();
                            break;
                        case Net.MethodDataType.PlayerData:
                            Player = new Player(packet.GetInt(), Spawn);
                            break;
                    }
                    break;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            while (_connection.Received.TryDequeue(out Packet packet)) Handle(packet);
            // Created only once: it needs the Player from PlayerData and at least one buffered id.
            // The team colour wraps around, e.g. player id 9 gives index 9 % 8 = 1, DodgerBlue.
            if (Character == null && Player != null && _bufferedGlobalIDs.Count > 0)
                Character = new Character(TeamColors[Player.ID % TeamColors.Length], Player, Spawn, true) { CanMove = true };
            // Refills when fewer than 50 / 2 = 25 ids remain and no request is pending.
            if (_bufferedGlobalIDs.Count < GLOBAL_ID_REQUEST / 2 && !_globalIDsRequested) RequestGlobalIDs();

            Input(Keyboard.GetState(), Mouse.GetState(), gameTime);
            World.Update(gameTime);
            // Loops over a snapshot, so menus added or removed during the loop don't change this
            // pass; entries may be null, hence the null check.
            foreach (Menu menu in _menus.ToArray()) menu?.Update(gameTime);
            // The camera stays where it was while there is no live character.
            if (Character != null && Character.IsAlive) Net.ClientCameraPosition = Character.Position;
            base.Update(gameTime);
        }

        /// <summary>
        /// Moves the character, then hands the keys that went down or up to it, and the key downs and clicks to the open menus.
        /// </summary>
        public void Input(KeyboardState keyboard, MouseState mouse, GameTime gameTime)
        {
            // A press counts only when the key is down now and was up in the previous state. If W
            // is held for two frames, Move runs in both frames but KeyDown runs only in the first.
            // Releases go to the character only and never to the menus.
            bool steering = Character != null && Character.IsAlive;
            if (steering) Character.Move(keyboard, gameTime);
            foreach (Keys key in keyboard.GetPressedKeys())
                if (_keyboard.IsKeyUp(key))
                {
                    if (steering) Character.KeyDown(key);
                    foreach (Menu menu in _menus.ToArray()) menu?.HandleKey(key, KeyState.Down);
                }
            if (steering)
                foreach (Keys key in _keyboard.GetPressedKeys())
                    if (keyboard.IsKeyUp(key)) Character.KeyUp(key);
            // Clicks fire on the frame the button goes from released to pressed, not while it is
            // held.
            if (mouse.LeftButton == ButtonState.Pressed && _mouse.LeftButton == ButtonState.Released)
                foreach (Menu menu in _menus.ToArray()) menu?.LeftClick();
            if (mouse.RightButton == ButtonState.Pressed && _mouse.RightButton == ButtonState.Released)
                foreach (Menu menu in _menus.ToArray()) menu?.RightClick();
            // Must come last: the next call detects its presses and releases against these states.
            _keyboard = keyboard;
            _mouse = mouse;
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // FrontToBack orders the sprites by layer depth; PointClamp keeps the textures sharp
            // when they are scaled by 4.
            _spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp);
            // The camera position is drawn at the window centre, e.g. (400, 240) in an 800x480
            // window.
            Vector2 screenMiddle = Window.ClientBounds.Size.ToVector2() / 2;
            foreach (GameObject gameObject in Net.LocalGameObjectList.GameObjects)
                if (gameObject != null && gameObject.IsAlive)
                    gameObject.Draw(_spriteBatch, SCALE, screenMiddle, Net.ClientCameraPosition);
            foreach (Menu menu in _menus)
                menu?.Draw(SCALE, _spriteBatch, Net.ClientCameraPosition, Window);
            _spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
