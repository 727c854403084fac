using GameLibrary.GameObjects.Projectiles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NetworkingLibrary;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Dispenser cap to shoot caps out.
	/// </summary>
	public class DispenserCap : Cap
	{
		private static Texture2D _dispenserCapTexture;
		/// <inheritdoc />
		public DispenserCap(Color team, float rotation, Building attachedTo, int attachmentID, Vector2 attachOffset) : base(team, rotation, TypeID, attachedTo, attachmentID, attachOffset)
		{
			TextureCenter = new Vector2(2.5f, 2.5f);
			Refresh();
			IsInitialized = true;
		}
		/// <summary>
		/// Serialize constructor
		/// </summary>
		public DispenserCap(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{
			TextureCenter = new Vector2(2.5f, 2.5f);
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
		///<inheritdoc />
		protected override bool CanCollideWith(GameObject check)
		{
			return false;
		}
		/// <inheritdoc />
		public override Texture2D Texture { get => _dispenserCapTexture; }
		/// <summary>
		/// Preloads textures for cap object
		/// </summary>
		/// <param name="content"></param>
		public static void ClientLoad(ContentManager content)
		{
			_dispenserCapTexture  = content.Load<Texture2D>("DispenserCap");
		}
	}
}
