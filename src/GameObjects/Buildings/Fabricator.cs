/*
 * Defines a 22 by 22 building with eight ports that calls DispenseFromCaps after each base update.
 * It is created either locally from team and position or from a received packet, and every
 * instance draws the shared static FabricatorTexture that ClientLoad fills.
 */
using Microsoft.Win32.SafeHandles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;
using System.Runtime.CompilerServices;

namespace GameLibrary.GameObjects.Buildings
{
    public class Fabricator : Building
    {
        public override float Health { get; set; } = 500;

        public override float DrawLayerDepth { get; } = 80;

        public override Hitbox Collider { get; protected set; } = new Hitbox(new RectangleF(0, 0, 22, 22));

        public static readonly Vector2 TextureCenterS = new Vector2(11.5f, 11.5f);

        public static Texture2D FabricatorTexture;

        public static Vector2 PlaceOffset { get => new Vector2(6, 5); }

        public static int TypeID { get; private set; }
        public static void Init(int typeID)
        {
            TypeID = typeID;
        }

        /// <summary>
        /// TypeID must already be set by Init; here Refresh runs before TextureCenter is assigned.
        /// </summary>
        public Fabricator(Color team, Vector2 position) : base(team, position, TypeID)
        {
            Refresh();
            TextureCenter = TextureCenterS;
            IsInitialized = true;
        }

        public Fabricator(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
        {
            TextureCenter = TextureCenterS;

            IsInitialized = true;

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            DispenseFromCaps(gameTime);
        }

        protected override void SetPorts()
        {
            // Two ports per side, in pairs that share the rotation at the same index of
            // PortRotation: the +Y side at 0, +X at 90, -Y at 180, -X at 270.
            PortOffsets = new Vector2[]
            {
                new Vector2(-6, 11), new Vector2(5, 11), new Vector2(10,6), new Vector2(10,-5), new Vector2(5,-10), new Vector2(-6,-10), new Vector2(-11,-5), new Vector2(-11,6),
            };
            PortRotation = new float[]
            {
                0, 0, 90,90, 180,180, 270,270
            };
        }
        /// <summary>
        /// Read on every access, so instances created before ClientLoad still show the texture once
        /// it is loaded.
        /// </summary>
        public override Texture2D Texture => FabricatorTexture;

        public static void ClientLoad(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            FabricatorTexture = content.Load<Texture2D>("Fabricator");
        }
    }
}
