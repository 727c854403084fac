using GameLibrary.GameObjects.Projectiles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Intake cap to bring caps into buildings
	/// </summary>
	public class IntakeCap : Cap
	{
		private static Texture2D _intakeCapTexture;
		/// <inheritdoc />
		public IntakeCap(Color team, float rotation, Building attachedTo, int attachmentID, Vector2 attachOffset) : base(team, rotation, TypeID, attachedTo, attachmentID, attachOffset)
		{
			TextureCenter = new Vector2(2.5f, 1.5f);
			Refresh();
			IsInitialized = true;
		}
		/// <summary>
		/// Serialize constructor
		/// </summary>
		public IntakeCap(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{
			TextureCenter = new Vector2(2.5f, 1.5f);
			IsInitialized = true;
		}
		/// <inheritdoc />
		public override Packet GetPacket()
		{
			return base.GetPacket();
		}
		/// <summary>
		/// Globally unique typeID of cap (don't change after).
		/// </summary>
		public static int TypeID { get; private set; }
		/// <summary>
		/// Initiates the static type of the object.
		/// </summary>
		public static void Init(int typeID)
		{
			TypeID = typeID;
		}
		/// <inheritdoc />
		protected override void OnCollosion(GameObject collider)
		{
			if (Net.ServerSide && collider.TypeID == GameLibrary.GameObjects.Projectiles.PackageProjectile.TypeID)
			{
				Vector2 opposite = collider.Direction;
				opposite.Round();
				Vector2 direction = Direction;
				direction.Round();
				if (opposite == -direction)
				{
					collider.Delete();
					AttachedTo.Ammo++;
				}
			}

			base.OnCollosion(collider);
		}
		/// <inheritdoc />
		public override Texture2D Texture { get => _intakeCapTexture; }
		/// <summary>
		/// Preloads textures for cap object
		/// </summary>
		/// <param name="content"></param>
		public static void ClientLoad(ContentManager content)
		{
			_intakeCapTexture  = content.Load<Texture2D>("IntakeCap");
		}
	}
}
