/*
 * Defines the abstract networked game entity, the list that hands out its IDs, and helpers for
 * drawing and vector maths. Each GameObject puts itself in a shared static GameObjectList when it
 * is built. Its Position setter works out which sector cell it is in and moves it between sectors,
 * and Update tests for collisions against the 3x3 block of sectors around it. State is written to
 * a Packet by GetPacket and read back by Receive or the packet constructor, and SaveAll/Loadall
 * store those packets in a file. GameObject.Init must run before any object is built, because it
 * sets the shared list and callbacks and numbers the subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace GameLibrary
{
    /// <summary>
    /// Extension helpers used by GameObject for drawing and for rotating collision points.
    /// </summary>
    public static class GameExtentions
    {
        /// <summary>
        /// Makes a new texture of the same size on the same device and copies every pixel into it.
        /// The buffer holds Width*Height*4 bytes, one 4-byte value per pixel, so a 32x16 texture
        /// uses 2048 bytes.
        /// </summary>
        public static Texture2D Clone(this Texture2D original)
        {
            Texture2D t = new Texture2D(original.GraphicsDevice, original.Width, original.Height);
            byte[] data = new byte[(original.Height * original.Width) * 4];
            original.GetData(data, 0, data.Length);
            t.SetData(data, 0, data.Length);
            return t;
        }

        /// <summary>
        /// Rotates counterclockwise in a Y-up frame after turning degrees into radians, so (1,0)
        /// rotated by 90 gives about (0,1). Rotating by a negative angle turns clockwise, which is
        /// how collision code applies an object's heading.
        /// </summary>
        public static Vector2 Rotate(this Vector2 v, float degrees) //from https://stackoverflow.com/questions/5301918/why-doesnt-this-vector2-rotation-function-in-c-sharp-work/5302039#5302039
        {
            return new Vector2(
                (float)(v.X * Math.Cos(degrees / 180f * Math.PI) - v.Y * Math.Sin(degrees / 180f * Math.PI)),
                (float)(v.X * Math.Sin(degrees / 180f * Math.PI) + v.Y * Math.Cos(degrees / 180f * Math.PI))
            );
        }

        /// <summary>
        /// World positions are Y-up, so Y is negated and both axes are multiplied by scale to get
        /// screen pixels, and screenMiddle moves the origin to the window centre. Both axes are
        /// rounded to whole pixels, and odd scales add a half pixel. For example, position (3,2) at
        /// scale 3 lands at (9.5,-5.5) plus screenMiddle. Rotation is turned from degrees into
        /// radians, and the layer depth is divided by 1000, so depths from 0 to 1000 fill
        /// SpriteBatch's 0 to 1 range.
        /// </summary>
        public static void Draw(this Texture2D texture, SpriteBatch spriteBatch, Vector2 position, float rotation, float scale, Vector2 screenMiddle, Color color, Vector2 textureCenter, float drawLayerDepth)
        {
            spriteBatch.Draw(texture, new Vector2((int)Math.Round(position.X * scale) + (scale % 2 == 0 ? 0 : .5f), (int)Math.Round(-position.Y * scale) + (scale % 2 == 0 ? 0 : .5f)) + screenMiddle, null, color, rotation * (float)Math.PI / 180f, textureCenter, new Vector2(scale), SpriteEffects.None, drawLayerDepth / 1000f);
        }
    }

    /// <summary>
    /// Subclasses are found by reflection in Init and need public static Init(int) and
    /// ClientLoad(ContentManager) methods, or they get no type ID.
    /// </summary>
    public abstract class GameObject
    {
        public delegate void GameObjectEvent();

        #region Properties
        public bool IsInitialized { get; protected set; }
        public bool IsAlive { get; set; } = true;
        public virtual bool IsVisible { get; set; } = true;
        private Vector2 _position;
        /// <summary>
        /// Every assignment, including those in the constructors and in Receive, reruns
        /// UpdateSectorPosition, so moving an object is what files it into its sector.
        /// </summary>
        public virtual Vector2 Position { get {return _position; } set
            {
                    _position = value;
                    if (!IsAlive) throw new GameObjectNotAliveException();
                    UpdateSectorPosition();
            } }
        public virtual Vector2 Speed { get; set; }
        /// <summary>
        /// in degrees
        /// </summary>
        public float Rotation { get; set; }

        /// <summary>
        /// Rotation 0 points along +Y and grows clockwise, so 90 degrees gives (1,0).
        /// </summary>
        public Vector2 Direction { get { if (IsAlive) { return ToDirection(Rotation); } else { throw new GameObjectNotAliveException(); } }
            // Atan2(X, Y) with swapped arguments measures the angle from +Y toward +X, which
            // undoes ToDirection: (1,0) gives atan2(1,0) = 90 degrees.
            set { if (IsAlive) { Rotation = (float)(Math.Atan2(value.X, value.Y) / Math.PI * 180d); } else { throw new GameObjectNotAliveException(); } } }

        /// <summary>
        /// Gives a unit vector as (sin, cos) of the angle in radians, so rotation 0 gives (0,1) and
        /// 180 gives about (0,-1).
        /// </summary>
        public static Vector2 ToDirection(float rotation) { return new Vector2((float)Math.Sin(rotation * Math.PI / 180d), (float)Math.Cos(rotation * Math.PI / 180d)); }

        public Color Team { get; set; }
        public virtual bool TakeDamage { get; } = true;
        public virtual bool CheckCollision { get; } = true;
        public virtual bool IsSelectable { get; } = true;
        /// <summary>
        /// When true, Receive moves the position forward by the time the packet spent travelling.
        /// </summary>
        protected bool CompensateLatency { get; set; } = true;
        public virtual float Health { get; set; }
        public virtual float Damage { get; protected set; }
        /// <summary>
        /// Seconds this object has been updated, added to in each Update call.
        /// </summary>
        public double LifeSpan { get; private set; }
        /// <summary>
        /// On the server this equals LocalID. On the client it comes from the buffered pool, or
        /// from the packet for objects sent by others.
        /// </summary>
        public int GlobalID { get; }
        /// <summary>
        /// Index of this object's slot in LocalGameObjectList.GameObjects.
        /// </summary>
        public int LocalID { get; }
        public int TypeID { get; set; }
        /// <summary>
        /// On the client, an object whose sector falls outside the client's sector window is marked
        /// dead unless this is set.
        /// </summary>
        public bool IgnoreSectorRange { get; set; }
        public virtual bool FastRefresh { get; }
        public virtual Texture2D Texture { get; internal set; }
        public virtual float DrawLayerDepth { get; }
        public Vector2 TextureCenter { get; protected set; }
        public virtual Hitbox Collider { get; protected set; }
        /// <summary>
        /// Cell coordinates in the global grid, 100 world units per cell and offset by 1000. See
        /// GetGlobalSectorPosition.
        /// </summary>
        public Point GlobalSectorPosition { get; private set; }
        /// <summary>
        /// Moves the global cell into the client's grid array so that ClientSectorOrigin lands at
        /// index CLIENT_SIZE/2 on both axes. Cells further than half the grid away give indices
        /// outside 0..CLIENT_SIZE-1.
        /// </summary>
        private Point LocalSectorPosition { get { return new Point(GlobalSectorPosition.X - SectorGrid.ClientSectorOrigin.X + SectorGrid.CLIENT_SIZE / 2, GlobalSectorPosition.Y - SectorGrid.ClientSectorOrigin.Y + SectorGrid.CLIENT_SIZE / 2); } }
        public Sector CurrentSector { get; private set; }
        /// <summary>
        /// The 3x3 block of cells around CurrentSector, itself included, from the top row to the
        /// bottom row. It needs CurrentSector to be set, and an entry is null wherever GetSector
        /// returns null.
        /// </summary>
        public Sector[] SurroundingSectors { get { return new Sector[] { 
            SectorGrid.GetSector(CurrentSector.Position + new Point(-1, 1)), SectorGrid.GetSector(CurrentSector.Position + new Point(0, 1)), SectorGrid.GetSector(CurrentSector.Position + new Point(1, 1)),
            SectorGrid.GetSector(CurrentSector.Position + new Point(-1, 0)), SectorGrid.GetSector(CurrentSector.Position + new Point(0, 0)), SectorGrid.GetSector(CurrentSector.Position + new Point(1, 0)),
            SectorGrid.GetSector(CurrentSector.Position + new Point(-1, -1)), SectorGrid.GetSector(CurrentSector.Position + new Point(0, -1)), SectorGrid.GetSector(CurrentSector.Position + new Point(1, -1)) 
        }; } }

        /// <summary>
        /// Should ONLY be used for checking information, doing anything to this or its GameObjects could cause an exception or glitches
        /// </summary>
        public static GameObjectList LocalGameObjectList {get; private set;}
        #endregion

        #region Class Management
        /// <summary>
        /// A type's position in this list is its type ID, as handed out by Init.
        /// </summary>
        private static List<Type> subClasses = new List<Type>();

        /// <summary>
        /// Used by UpdateSectorPosition so that moving one object between sectors cannot overlap
        /// with another move of the same object.
        /// </summary>
        private object _posLock = new object();
        #endregion

        #region Init
        /// <summary>
        /// Builds a locally created object. It first takes a slot in the shared list, then sets its
        /// position, which places it in a sector, then its rotation, global ID, type and team.
        /// </summary>
        public GameObject(int typeID, Vector2 position, float rotation, Color team, bool ignoreSectorRange = false)
        {
            LocalID = LocalGameObjectList.Add(this);
            // Set before Position because the sector update started by the Position setter reads
            // it on the client.
            IgnoreSectorRange = ignoreSectorRange;
            Position = position;
            Rotation = rotation;
            if (Net.ClientSide)
            {
                // RequestGlobalID throws if the buffer is empty.
                GlobalID = LocalGameObjectList.RequestGlobalID(); //be sure that enough IDs are buffered to not run out at some point
            }
            if (Net.ServerSide)
            {
                GlobalID = LocalID;
            }
            TypeID = typeID;
            Team = team;

            
        }

        /// <summary>
        /// Constructor for inherited GameObjects, sets the Speed, Position, Rotation and Team Properties based on the given packet
        /// </summary>
        /// <param name="packet"></param>
        public GameObject(int globalID, int typeID, Packet packet)
        {
            // The ID must name an existing slot. Loadall fills the list with nulls up to the saved
            // count first, so saved IDs pass this check.
            if (Net.ServerSide && (globalID < 0 || globalID >= LocalGameObjectList.GameObjects.Count)) throw new ArgumentOutOfRangeException(nameof(globalID));
            GlobalID = globalID;
            TypeID = typeID;
            // Receive sets Position, and on the client that can mark the object dead if it lies
            // outside the sector window.
            Receive(packet);
            // A client object that Receive marked dead is never given a slot, and its LocalID
            // stays 0.
            if (IsAlive && Net.ClientSide)
            {
                LocalID = LocalGameObjectList.Add(this);
            }
            if (Net.ServerSide)
            {
                LocalID = GlobalID;
                // On the server the object takes the slot whose index is its global ID.
                LocalGameObjectList.GameObjects[LocalID] = this;
                if (!(this == LocalGameObjectList.GameObjects[GlobalID])) throw new Exception("GameObject LocalID does not match");
            }
        }
        #endregion

        #region Packages
        /// <summary>
        /// Field order must match what readers expect: GlobalID and TypeID first, then timestamp,
        /// speed X/Y, position X/Y, rotation, team R/G/B and health, which is the order Receive
        /// reads after the two IDs.
        /// </summary>
        public virtual Packet GetPacket()
        {
            // TypeID -1 in the packet marks a deleted object. It also stops the server's sector
            // update from filing the object again.
            if (!IsAlive) TypeID = -1;

            return new Packet(GlobalID, TypeID, Net.GlobalTime, Speed.X, Speed.Y, Position.X, Position.Y, Rotation, Team.R, Team.G, Team.B, Health);
        }

        /// <summary>
        /// Unlike the other refresh methods this has no alive check, so Delete can use it to send
        /// the object's death.
        /// </summary>
        public void Refresh() { _refresh.Invoke(this); }

        public void RefreshPlayer(Player player)
        {
            if (IsAlive)
            {
                _refreshPlayer.Invoke(this, player);
            }
            else { throw new GameObjectNotAliveException(); }
        }

        public void RefreshIgnore(Player ignore)
        {
            if (IsAlive) { _refreshIgnore.Invoke(this, ignore); } else { throw new GameObjectNotAliveException(); }
        }

        /// <summary>
        /// Callbacks set once by Init and shared by every object.
        /// </summary>
        private static Net.RefreshGameObject _refresh;
        private static Net.RefreshGameObjectPlayer _refreshPlayer;
        private static Net.RefreshGameObjectIgnore _refreshIgnore;

        /// <summary>
        /// ReceiveData
        /// </summary>
        /// <param name="packet"></param>
        /// <returns>Returns the timestamp</returns>
        public virtual double Receive(Packet packet)
        {
            if (IsAlive)
            {
                double timeStamp = packet.GetDouble();
                float lag = (float)(Net.GlobalTime - timeStamp); //lag in seconds since packet creation
                if (!CompensateLatency) lag = 0;

                // Speed is read before position because the lag shift uses the new speed.
                Speed = new Vector2(packet.GetFloat(), packet.GetFloat());
                Position = new Vector2(packet.GetFloat() + lag * Speed.X, packet.GetFloat() + lag * Speed.Y);
                Rotation = packet.GetFloat();
                Team = new Color(packet.GetByte(), packet.GetByte(), packet.GetByte());
                Health = packet.GetFloat();

                return timeStamp;
            }
            else { throw new GameObjectNotAliveException(); }
        }
        #endregion

        #region Update
        public virtual void Update(GameTime gameTime)
        {
            if (IsAlive)
            {
                LifeSpan += gameTime.ElapsedGameTime.TotalSeconds;

                Position += Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Objects without a sector, such as client objects kept alive outside the window
                // by IgnoreSectorRange, skip the collision scan.
                if (CheckCollision & CurrentSector != null)
                {
                    foreach (Sector sector in SurroundingSectors) if (sector != null) //list can be empty
                    for (int e = 0; e < sector.GameObjects.Count; e++)
                    {
                        GameObject gameObject = sector.GameObjects[e];
                        if (gameObject != null && gameObject.IsAlive && this != gameObject && CanCollideWith(gameObject) && IsColliding(gameObject))
                        {
                            // Both sides are told from this one check, so each gets the other's
                            // damage.
                            OnCollosion(gameObject);
                            gameObject.OnCollosion(this);
                        }
                    }
                }

                // Runs after the collision scan, so damage taken this frame can delete the object
                // in the same update.
                if (Health <= 0) Delete();
            }
            else { throw new GameObjectNotAliveException(); }
        }

        /// <summary>
        /// A pair is tested only when both the team and the TypeID differ. Subclasses override this
        /// to allow more pairs.
        /// </summary>
        protected virtual bool CanCollideWith(GameObject check)
        {
            return check.Team != Team && check.TypeID != TypeID; //should not collide with GameObjects of the same team, and only with the same type if defined otherwise in CheckCollision  
        }
        #endregion

        #region Draw
        public virtual void Draw(SpriteBatch spriteBatch, float scale, Vector2 screenMiddle, Vector2 cameraPos)
        {
            if (IsAlive)
            {
                // Draws relative to the camera and uses the team colour as the tint.
                if (Texture != null && IsVisible) Texture.Draw(spriteBatch, Position - cameraPos, Rotation, scale, screenMiddle, Team, TextureCenter, DrawLayerDepth);
            }
            else { throw new GameObjectNotAliveException(); }
        }
        #endregion

        #region Collision
        /// <summary>
        /// Damage applies only across teams, only when the collider's damage is not zero, and only
        /// if both objects take damage. For example, health 10 hit by damage 3 leaves 7.
        /// </summary>
        protected virtual void OnCollosion(GameObject collider)
        {
                if (Team != collider.Team && collider.Damage != 0 && TakeDamage && collider.TakeDamage) 
                { 
                    Health -= collider.Damage; 
                }
        }

        public bool IsCollidingOLD(GameObject check)
        {
            return false;
        }

        /// <summary>
        /// For each pair of boxes, a cheap distance test runs first. Then each whole-pixel point of
        /// the other box is moved into this box's rotated frame and tested for being inside it. The
        /// first hit returns true, and a pair that passes the first test costs Width*Height steps.
        /// </summary>
        public bool IsColliding(GameObject check)
        {
            //this is pretty inefficient, although it should not be used with larger amounts of pixels at hitboxes
            foreach (RectangleF thisTemp in Collider.Boxes)
            {
                foreach (RectangleF checkTemp in check.Collider.Boxes)
                {
                    // Rejects a pair when the squared distance between box centres is at least the
                    // sum of the boxes' squared diagonals. Two 4x4 boxes give 32+32=64, so centres
                    // 8 or more apart skip the pixel scan.
                    if (thisTemp.Size.LengthSquared() + checkTemp.Size.LengthSquared() > (thisTemp.Position + Position - checkTemp.Position - check.Position).LengthSquared())
                    {
                        for (int x = 0; x < checkTemp.Width; x++)
                            for (int y = 0; y < checkTemp.Height; y++)
                            {
                                // The pixel's offset from its box centre, plus the box offset,
                                // rotated by -Rotation into world orientation, which turns it
                                // clockwise to match ToDirection.
                                Vector2 check2 = GameExtentions.Rotate(new Vector2(x - checkTemp.Width / 2f + checkTemp.Position.X, y - checkTemp.Height / 2f + checkTemp.Position.Y), -check.Rotation); //RectangleF Position is center rotated!!
                                // Takes the world point relative to this box's world centre, then
                                // rotates by +Rotation to undo this object's heading. The result
                                // is in this box's own unrotated frame.
                                Vector2 checkPosition = GameExtentions.Rotate(check.Position + check2 - (Position + GameExtentions.Rotate(thisTemp.Position, -Rotation)), Rotation);
                                checkPosition = new Vector2((float)Math.Round(checkPosition.X), (float)Math.Round(checkPosition.Y));

                                // The bounds are strict, so a point exactly on an edge is not a
                                // hit.
                                if (checkPosition.X > -thisTemp.Width / 2f && checkPosition.X < thisTemp.Width / 2f && checkPosition.Y > -thisTemp.Height / 2f && checkPosition.Y < thisTemp.Height / 2f)
                                {
                                    return true;
                                }
                                
                            }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Sector Related
        /// <summary>
        /// Recomputes the cell and moves the object only when the cell changed, when it has no
        /// sector, or when forced. The client indexes its local window and marks the object dead
        /// outside it unless IgnoreSectorRange is set. The server indexes the global grid directly.
        /// </summary>
        public virtual void UpdateSectorPosition(bool forceUpdate = false)
        {
            if (IsAlive)
            {
                lock (_posLock)
                {
                    Point lastSectorPos = GlobalSectorPosition;
                    SetGlobalSectorPosition();
                    Point posChange = GlobalSectorPosition - lastSectorPos;
                    //Sector change
                    if ((posChange.X != 0 || posChange.Y != 0 || CurrentSector == null || forceUpdate))
                    {
                        // The object leaves the old sector before joining a new one, so it is
                        // never listed in two sectors.
                        if (CurrentSector != null) CurrentSector.RemoveGameObject(this);
                        if (Net.ClientSide)
                        {
                            if (LocalSectorPosition.X >= 0 && LocalSectorPosition.X < SectorGrid.CLIENT_SIZE && LocalSectorPosition.Y >= 0 && LocalSectorPosition.Y < SectorGrid.CLIENT_SIZE)
                            { SectorGrid.Sectors[LocalSectorPosition.X, LocalSectorPosition.Y].AddGameObject(this); CurrentSector = SectorGrid.Sectors[LocalSectorPosition.X, LocalSectorPosition.Y]; }
                            else { if (!IgnoreSectorRange) IsAlive = false; CurrentSector = null; } // !Should only be called if inside a SectorGrid!
                        }
                        // Objects whose TypeID is -1 are left out of every sector.
                        if (Net.ServerSide && TypeID != -1) { CurrentSector = SectorGrid.Sectors[GlobalSectorPosition.X, GlobalSectorPosition.Y]; CurrentSector.AddGameObject(this); }
                    }
                }
            }
            else { throw new GameObjectNotAliveException(); }
        }

        /// <summary>
        /// Empty hook that subclasses can override to take a named message with any data.
        /// </summary>
        public virtual void Message(string type, params object[] data)
        {
            
        }

        private void SetGlobalSectorPosition()
        {
            GlobalSectorPosition = GetGlobalSectorPosition();
        }

        /// <summary>
        /// Each cell is 100 units wide, and the +1000 keeps indices positive for positions down to
        /// about -100000. The -0.5 on X works roughly as a floor and the +0.5 on Y roughly as a
        /// ceiling, so position (150,150) gives cell (1001,1002).
        /// </summary>
        internal Point GetGlobalSectorPosition()
        {
            return new Point((int)Math.Round((Position.X / 100) + 1000 - .5f), (int)Math.Round((Position.Y / 100) + 1000 + .5f));
        }
        #endregion

        #region Delete
        /// <summary>
        /// Only the first call does anything: it marks the object dead, sends a refresh, whose
        /// packet then carries TypeID -1, and raises OnDeath.
        /// </summary>
        public void Delete()
        {
            if (IsAlive)
            {
                IsAlive = false;
                Refresh();
                OnDeath();
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check.
        /// </summary>
        public GameObjectEvent OnDeath = delegate () { };
        #endregion

        #region Init and Loading
        /// <summary>
        /// Type IDs follow the order GetTypes returns, counting only subclasses that have both Init
        /// and ClientLoad. Client and server agree on IDs only if they list the same types in the
        /// same order. A null content manager skips ClientLoad.
        /// </summary>
        public static void Init(GameObjectList localGameObjectList, Net.RefreshGameObject refresh, Net.RefreshGameObjectPlayer refreshPlayer, Net.RefreshGameObjectIgnore refreshIgnore, Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            _refresh = refresh;
            _refreshPlayer = refreshPlayer;
            _refreshIgnore = refreshIgnore;

            LocalGameObjectList = localGameObjectList;
            int typeID = 0;
            Type[] allTypes = Assembly.GetAssembly(typeof(GameObject)).GetTypes();
            foreach (Type tempType in allTypes)
                if (tempType.IsSubclassOf(typeof(GameObject)))
                {
                    subClasses.Add(tempType);
                    MethodInfo init = tempType.GetMethod("Init");
                    MethodInfo clientLoad = tempType.GetMethod("ClientLoad");
                    if(init != null && clientLoad != null)
                    {
                        // Each qualifying subclass's static Init receives its type ID.
                        init.Invoke(null, new object[] { typeID });
                        if (contentManager != null) clientLoad.Invoke(null, new object[] {contentManager});
                        typeID++;
                    }
                    else
                    {
                        // Dropping types that lack the loaders keeps each list index equal to the
                        // type ID given to Init.
                        subClasses.Remove(tempType);
                    }
                }
        }

        public static Type GetGameObjectType(int typeID) { if (typeID < 0 || typeID >= subClasses.Count) return null; else return subClasses[typeID]; }
        #endregion
    }

    /// <summary>
    /// Thrown by GameObject members used after the object is marked dead.
    /// </summary>
    public class GameObjectNotAliveException : Exception
    {
        public GameObjectNotAliveException() : base("GameObject has been deleted and can therefore not be used. Use the IsAlive Property of a GameObject to check if it is usable.")
        {

        }
    }

    /// <summary>
    /// A slot list indexed by LocalID. Freed slots are reused only after they have been empty for
    /// MINIMUM_EMPTY_TIME, and on the client a queue of pre-assigned global IDs is kept.
    /// </summary>
    public class GameObjectList
    {
        #region Properties
        public List<GameObject> GameObjects { get; private set; }
        List<EmptyIDData> _empty;
        public GameObjectList(int increaseStep) { GameObjects = new List<GameObject>(increaseStep); _empty = new List<EmptyIDData>(); _increaseStep = increaseStep; }

        public GameObjectList(int increaseStep, List<int> bufferedGlobalIDs) { GameObjects = new List<GameObject>(increaseStep); _empty = new List<EmptyIDData>(); _increaseStep = increaseStep; _bufferedGlobalIDs = bufferedGlobalIDs; }
        #endregion

        /// <summary>
        /// The client scans for a live object with a matching global ID. The server indexes the
        /// list directly by ID. Outside either side, or when nothing matches, it returns null.
        /// </summary>
        public GameObject Find(int globalID)
        {
            if (Net.ClientSide)
            {
                for (int i = 0; i < GameObjects.Count; i++)
                {
                    if (GameObjects[i] != null && GameObjects[i].IsAlive && GameObjects[i].GlobalID == globalID) return GameObjects[i];
                }
            }
            if (Net.ServerSide)
            {
                if (globalID < 0 || globalID >= GameObjects.Count) return null;
                return GameObjects[globalID]; //Warning: this assumes GlobalIDs and LocalIDs to be equal
            }
            return null;
        }

        #region Changes
        int _increaseStep; //number of Entities by which the storage for GameObjects is increased once on the client side
        const int MINIMUM_EMPTY_TIME = 100; //in seconds !ATTENTION! ONLY CHANGE WHEN YOU ALSO CHANGE THE MAXIMUM PING TIME A CLIENT CAN HAVE WHILE PLAYING

        #region Saving and Loading
        /// <summary>
        /// Writes a 4-byte count of all slots, including empty and dead ones, followed by the
        /// packets of live objects back to back. Storing the slot count lets Loadall rebuild slots
        /// so that IDs stay in place.
        /// </summary>
        public void SaveAll(string path)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(GameObjects.Count));

            for (int i = 0; i < GameObjects.Count; i++)
            {
                if (GameObjects[i] != null && GameObjects[i].IsAlive)
                {
                    Packet gameObjectPacket = GameObjects[i].GetPacket();
                    bytes.AddRange(gameObjectPacket.Bytes);
                }
            }
            System.IO.File.WriteAllBytes(path, bytes.ToArray());
        }

        /// <summary>
        /// Rebuilds the list from a file written by SaveAll. The packet constructor is called by
        /// reflection for each object, and on the server side it puts each object in the slot at
        /// its global ID. Slots still null afterwards become free entries stamped with the current
        /// time.
        /// </summary>
        public void Loadall(string path)
        {
            byte[] input = System.IO.File.ReadAllBytes(path);
            byte[] leftover = new byte[0];
            int totalGameObjects = BitConverter.ToInt32(input, 0);
            byte[] bytes = new byte[input.Length - 4];
            Array.Copy(input, 4, bytes, 0, bytes.Length); //the first 4 bytes store the number of GameObjects saved

            GameObjects.Clear();
            _empty.Clear();
            while (GameObjects.Count < totalGameObjects) GameObjects.Add(null);
            List<Packet> gameObjectPackets = Packet.GetPackets(bytes, ref leftover);
            // Any bytes left that do not form a whole packet make the load fail.
            if (leftover.Length != 0) throw new Exception("GameObject Load failed!");
            

            foreach (Packet gameObjectPacket in gameObjectPackets)
            {
                // Reads the two IDs that GetPacket writes first, leaving the packet at the
                // timestamp that Receive reads next.
                int globalID = gameObjectPacket.GetInt();
                int typeID = gameObjectPacket.GetInt();
                Activator.CreateInstance(GameObject.GetGameObjectType(typeID), new object[] {globalID, typeID, gameObjectPacket });
            }
            for (int i = 0; i < GameObjects.Count; i++)
            {
                if (GameObjects[i] == null)
                _empty.Add(new EmptyIDData(i, Net.GlobalTime));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reuses the oldest freed slot once it has been free for more than MINIMUM_EMPTY_TIME.
        /// Otherwise a new null slot is added at the end, and capacity grows by _increaseStep at a
        /// time. A slot freed at time 50 is still held at 120 and can be reused after 150.
        /// </summary>
        int GetSlot()
        {
            if (_empty.Count > 0 && Net.GlobalTime - _empty[0].TimeStamp > MINIMUM_EMPTY_TIME) //assures that no GameObject wrongfully inherits a LocalID 
            {
                int localID = _empty[0].LocalID;
                _empty.RemoveAt(0);
                return localID;
            }
            else
            {
                lock (GameObjects)
                {
                    if (GameObjects.Count == GameObjects.Capacity)
                    {
                        GameObjects.Capacity = GameObjects.Count + _increaseStep;
                    }
                    GameObjects.Add(null);
                    return GameObjects.Count - 1;
                }
            }
        }
        public int Add(GameObject gameObject)
        {
            int localID = GetSlot();
            GameObjects[localID] = gameObject;

            return localID;
        }

        /// <summary>
        /// Reserves objectNo slots, all left null, and returns their indices in order.
        /// </summary>
        public int[] Assign(int objectNo)
        {
            int[] data = new int[objectNo];
            for (int i = 0; i < objectNo; i++)
            {
                data[i] = GetSlot();
            }
            return data;
        }
        /// <summary>
        /// Clears the slot and stamps when it was freed. It does not change the object's IsAlive.
        /// </summary>
        public void Remove(GameObject gameObject)
        {
            GameObjects[gameObject.LocalID] = null;
            _empty.Add(new EmptyIDData(gameObject.LocalID, Net.GlobalTime));
        }
        #endregion

        #region GlobalIDRequests
        List<int> _bufferedGlobalIDs = new List<int>();
        /// <summary>
        /// Hands out buffered IDs in first-in, first-out order.
        /// </summary>
        public int RequestGlobalID()
        {
            if (_bufferedGlobalIDs.Count == 0) throw new Exception("No more buffered GlobalIDs available.");
            int toRemove = _bufferedGlobalIDs[0];
            _bufferedGlobalIDs.RemoveAt(0);
            return toRemove;
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// A freed slot and the time it was freed. Entries are added to _empty as slots are freed, so
    /// index 0 is the oldest and GetSlot checks only that one.
    /// </summary>
    struct EmptyIDData
    {
        public int LocalID;
        public double TimeStamp;

        public EmptyIDData(int localID, double timeStamp)
        {
            LocalID = localID;
            TimeStamp = timeStamp;
        }
    }
}
