using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;
using System;
using System.Linq;

namespace GameLibrary.GameObjects.Projectiles
{
    /// <summary>
    /// Defines a slower projectile, with velocity set to direction times 100, that collides only
    /// with objects carrying the IntakeCap type id. Unlike DamageProjectile it also stores the
    /// unscaled direction in Direction, sets no damage of its own and leaves collision handling to
    /// the base class.
    /// </summary>
    public class PackageProjectile : Projectile
    {
        public override float Health { get; set; } = 10;

        private const int SPEED = 100;

        public static int TypeID { get; private set; }
        public static void Init(int typeID) 
        {
            TypeID = typeID;
        }

        /// <summary>
        /// Creates a new projectile
        /// </summary>
        /// <param name="team">color of team shooting</param>
        /// <param name="direction">Direction of Travel.</param>
        /// <param name="position">Where it comes from</param>
        /// <exception cref="Exception">if Direction had a length greater than 1.</exception>
        public PackageProjectile(Color team, Vector2 direction, Vector2 position) : base(team, direction * SPEED, position, TypeID)
        {
            // Runs after base construction; a direction of (1, 0) gives a velocity of (100, 0),
            // and any vector longer than 1 throws.
            if (direction.Length() > 1) throw new Exception("Direction Vector had a Length larger than 1.");
            TextureCenter = new Vector2(2.5f, 2.5f);
            // Kept unscaled, separate from the speed-scaled velocity passed to the base.
            Direction = direction;

            Refresh();
            IsInitialized = true;
        }

        /// <summary>
        /// Construct from Object Packet
        /// </summary>
        public PackageProjectile(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
        {
            TextureCenter = new Vector2(2.5f, 2.5f);

            IsInitialized = true;
        }

        private static Texture2D _texture;
        /// <summary>
        /// Null until ClientLoad has run, since _texture is only assigned there.
        /// </summary>
        public override Texture2D Texture => _texture;
        public static void ClientLoad(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            _texture = content.Load<Texture2D>("Package");
        }

        protected override bool CanCollideWith(GameObject check)
        {
            // Matching by type id alone ignores team, so a package can hit an intake cap belonging
            // to any team.
            return check.TypeID == IntakeCap.TypeID;
        }
    }
}
