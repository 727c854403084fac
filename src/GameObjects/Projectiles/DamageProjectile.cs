/*
 * Defines a team-fired projectile dealing 20 damage whose velocity handed to the base is its
 * direction scaled by 300. It collides only with objects of other teams and deletes itself on
 * hitting one that can take damage. Both constructors play the shot sound on the client, so a
 * projectile fired locally and one rebuilt from a packet each make the sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;
using System;
using System.Linq;

namespace GameLibrary.GameObjects.Projectiles
{
    public class DamageProjectile : Projectile
    {
        public override float Health { get; set; } = 10;
        public override float Damage { get; protected set; } = 20;
        private const int SPEED = 300;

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
        public DamageProjectile(Color team, Vector2 direction, Vector2 position) : base(team, direction * SPEED, position, TypeID)
        {
            // Checked after the base has already received the scaled velocity; a unit direction
            // such as (0.6, 0.8) gives (180, 240), while any longer vector throws.
            if (direction.Length() > 1) throw new Exception("Direction Vector had a Length larger than 1.");
            TextureCenter = new Vector2(2.5f, 2.5f);

            Refresh();
            IsInitialized = true;
            // Plays on the client only, so ClientLoad must have loaded the sound before a
            // projectile is created there.
            if (Net.ClientSide) _shootSound.Play();
        }


        public DamageProjectile(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
        {
            TextureCenter = new Vector2(2.5f,2.5f);

            IsInitialized = true;
            if (Net.ClientSide) _shootSound.Play();
        }




        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        protected override void OnCollosion(GameObject collider)
        {
            // Uses non-short-circuit &, so TakeDamage is read even for a teammate, and the base
            // handler still runs after Delete.
            if (Team != collider.Team & collider.TakeDamage)
                Delete();

            base.OnCollosion(collider);
        }

        protected override bool CanCollideWith(GameObject check)
        {
            // Objects on the shooter's team never count as collision candidates.
            return check.Team != Team;
        }

        private static Texture2D _projectileTexture;
        private static SoundEffect _shootSound;
        public override Texture2D Texture => _projectileTexture;
        public static void ClientLoad(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            _projectileTexture = content.Load<Texture2D>("Projectile");
            _shootSound = content.Load<SoundEffect>("ShootSound");
        }
    }
}
