/*
 * Defines a four-port junction building that picks one of six sprites and a rotation from which of
 * its ports lead to other buildings. It is built locally from team, position, a double flag and an
 * optional rotation, or from a packet, and Receive and GetPacket carry the double flag after the
 * base data. Update runs the base update and then DispenseFromCaps each frame. Init must run
 * before any local construction so the base receives the right type id, and ClientLoad before
 * construction so the Texture initializer gets a loaded sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;
using System;
using System.Linq;

namespace GameLibrary.GameObjects.Buildings
{
    public class Junction : Building
    {
        public bool IsDouble { get; private set; }

        public override float Health { get; set; } = 500;

        public override float DrawLayerDepth { get; } = 80;

        public override Hitbox Collider { get; protected set; } = new Hitbox(new RectangleF(0, 0, 11, 11));

        public static Texture2D JunctionTexture;
        public static Texture2D T0, T1, T2A, T2B, T3, T4;
        public static Texture2D Junction2Texture;
        public static readonly Vector2 TextureCenterS = new Vector2(5.5f, 5.5f);
        public static readonly Vector2 Texture2CenterS = new Vector2(5.5f, 11.5f);

        public static Vector2 PlaceOffset { get => new Vector2(); }

        /// <summary>
        /// Taken from JunctionTexture at construction, so it stays null for instances made before
        /// ClientLoad until CheckConnections picks a sprite.
        /// </summary>
        public override Texture2D Texture { get; internal set; } = JunctionTexture;

        public static int TypeID { get; private set; }
        public static void Init(int typeID)
        {
            TypeID = typeID;
        }

        /// <summary>
        /// The rotation argument is stored before Refresh so Refresh sees it; TypeID is 0 here
        /// unless Init has been called.
        /// </summary>
        public Junction(Color team, Vector2 position, bool isDouble, float rotation = 0) : base(team, position, TypeID)
        {
            IsDouble = isDouble;
            TextureCenter = TextureCenterS;
            Rotation = rotation;
            Refresh();
            IsInitialized = true;
        }

        public Junction(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
        {
            TextureCenter = TextureCenterS;

            IsInitialized = true;

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            DispenseFromCaps(gameTime);
        }

        /// <summary>
        /// Ports are ordered +Y, +X, -Y, -X, each 5 units from the centre, with rotations 0, 90,
        /// 180 and 270 at matching indices; CheckConnections indexes Connected in this order.
        /// </summary>
        protected override void SetPorts()
        {
            PortOffsets = new Vector2[]
            {
                new Vector2(0, 5), new Vector2(5, 0), new Vector2(0, -5), new Vector2(-5, 0)
            };

            PortRotation = new float[]
            {
                0, 90, 180, 270
            };
        }

        public override void CheckConnections()
        {
            base.CheckConnections();
            // Stops here whenever DoConnectionCheck is still true after the base call.
            if (DoConnectionCheck) return;

            var test = new bool[4];

            for (int x = 0; x < 4; x++)
            {
                // True only when the neighbour's runtime type is a subclass of Building, which
                // excludes an object whose type is exactly Building.
                test[x] = Connected[x].GetType().IsSubclassOf(typeof(Building));
            }

            // With nothing connected a double junction keeps its current Rotation, such as the one
            // given at construction; a single junction resets to 0.
            if (test.SequenceEqual(new bool[4] { false, false, false, false})) { Texture = T0; if (!IsDouble) Rotation = 0; }

            // Each of the remaining fifteen patterns appears once, so exactly one branch applies;
            // e.g. ports 0 and 3 connected gives {true,false,false,true}, so T2B at 270.
            if (test.SequenceEqual(new bool[4] { true, false, false, false})) { Texture = T1; Rotation = 0; }
            if (test.SequenceEqual(new bool[4] { false, true, false, false })) { Texture = T1; Rotation = 90; }
            if (test.SequenceEqual(new bool[4] { false, false, true, false })) { Texture = T1; Rotation = 180; }
            if (test.SequenceEqual(new bool[4] { false, false, false, true })) { Texture = T1; Rotation = 270; }

            if (test.SequenceEqual(new bool[4] { true, false, true, false })) { Texture = T2A; Rotation = 0; }
            if (test.SequenceEqual(new bool[4] { false, true, false, true })) { Texture = T2A; Rotation = 90; }

            if (test.SequenceEqual(new bool[4] { true, true, false, false })) { Texture = T2B; Rotation = 0; }
            if (test.SequenceEqual(new bool[4] { false, true, true, false })) { Texture = T2B; Rotation = 90; }
            if (test.SequenceEqual(new bool[4] { false, false, true, true })) { Texture = T2B; Rotation = 180; }
            if (test.SequenceEqual(new bool[4] { true, false, false, true })) { Texture = T2B; Rotation = 270; }

            if (test.SequenceEqual(new bool[4] { true, true, true, false })) { Texture = T3; Rotation = 0; }
            if (test.SequenceEqual(new bool[4] { false, true, true, true })) { Texture = T3; Rotation = 90; }
            if (test.SequenceEqual(new bool[4] { true, false, true, true })) { Texture = T3; Rotation = 180; }
            if (test.SequenceEqual(new bool[4] { true, true, false, true })) { Texture = T3; Rotation = 270; }

            if (test.SequenceEqual(new bool[4] { true, true, true, true })) { Texture = T4; Rotation = 0; }
        }

        public override double Receive(Packet packet)
        {
            double receiveTime = base.Receive(packet);
            // Must stay after base.Receive to mirror GetPacket, which appends the flag after the
            // base fields.
            IsDouble = packet.GetBool();

            return receiveTime;
        }

        public override Packet GetPacket()
        {
            Packet packet = base.GetPacket();

            packet.Add(IsDouble);

            return packet;
        }

        /// <summary>
        /// Loads the shared junction sprites; T0 also becomes JunctionTexture, the sprite new
        /// instances start with.
        /// </summary>
        public static void ClientLoad(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            T0 = content.Load<Texture2D>(@"Junctions\Junction");
            T1 = content.Load<Texture2D>(@"Junctions\Junction1");
            T2A = content.Load<Texture2D>(@"Junctions\Junction2A");
            T2B = content.Load<Texture2D>(@"Junctions\Junction2B");
            T3 = content.Load<Texture2D>(@"Junctions\Junction3");
            T4 = content.Load<Texture2D>(@"Junctions\Junction4");

            JunctionTexture = T0;
        }
    }
}
