/*
 * Base for projectiles: the constructor sets the starting Speed, Update deletes the projectile
 * once LifeSpan passes 20, and serialization passes straight through to GameObject.
 */
using Microsoft.Xna.Framework;
using NetworkingLibrary;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Base projectile class
	/// </summary>
	public abstract class Projectile : GameObject
	{
		private const float PROJECTILE_LIFESPAN = 20f;
		/// <inheritdoc />
		public override float    DrawLayerDepth { get; } = 110;
		/// <inheritdoc />
		public override Hitbox  Collider       { get; protected set; } = new Hitbox(new RectangleF(0, 0, 5,5));
		/// <summary>
		/// Creates a new Projectile instance
		/// </summary>
		public Projectile(Color team, Vector2 speed, Vector2 position, int typeID) : base(typeID, position, 0, team)
		{
			Speed = speed;
		}
		/// <summary>
		/// Serialize constructor
		/// </summary>
		public Projectile(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{}
		/// <inheritdoc />
		public override void Update(GameTime gameTime)
		{
			// Returning right after Delete means the expired projectile gets no further base
			// update this cycle.
			if (LifeSpan > PROJECTILE_LIFESPAN)
			{
				Delete();
				return;
			}
			base.Update(gameTime);
		}
		/// <inheritdoc />
		public override Packet GetPacket()
		{
			return base.GetPacket();
		}
		/// <inheritdoc />
		public override double Receive(Packet packet)
		{
			return base.Receive(packet);
		}
	}
}
