using Microsoft.Xna.Framework;
using NetworkingLibrary;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Non-interactive cap object attached to ports.
	/// </summary>
	public abstract class Cap : GameObject
	{
		/// <inheritdoc />
		public override bool IsVisible
		{
			get => base.IsVisible && (AttachedTo == null || AttachedTo.IsVisible);
			set => base.IsVisible = value;
		}
		/// <summary>
		/// Associated building it is attached to.
		/// </summary>
		public Building AttachedTo { get; private set; }
		/// <summary>
		/// Id so server has a List object Id to create building.
		/// </summary>
		public int      AttachedToGlobalID { get; set; }
		/// <summary>
		/// Id associated with connected port object.
		/// </summary>
		public int      AttachmentID       { get; private set; }
		/// <inheritdoc />
		public override bool IsSelectable { get; } = false;
		/// <inheritdoc />
		public override bool        CheckCollision => false;
		/// <inheritdoc />
		public override float       DrawLayerDepth { get; } = 90f;
		/// <inheritdoc />
		public override Hitbox      Collider       { get; protected set; } = new Hitbox(new RectangleF(0, 4, 5, 8));
		/// <inheritdoc />
		public override Vector2 Position
		{
			get => (AttachedTo != null ? AttachedTo.Position : Net.ClientCameraPosition)+AttachOffset;
		}
		/// <inheritdoc />
		public override Vector2 Speed => AttachedTo == null ? new Vector2() : AttachedTo.Speed;
		/// <summary>
		/// AttachOffset adds a 2d offset onto the port location.
		/// </summary>
		public Vector2          AttachOffset   { get; set; }
		/// <inheritdoc />
		public override  float  Health         { get; set; } = 10;
		/// <inheritdoc />
		public override bool TakeDamage { get; } = false;
		/// <summary>
		/// Base constructor for Caps.
		/// </summary>
		/// <param name="team"></param>
		/// <param name="rotation"></param>
		/// <param name="typeID"></param>
		/// <param name="attachedTo"></param>
		/// <param name="attachmentID"></param>
		/// <param name="attachOffset"></param>
		public Cap(Color team, float rotation, int typeID, Building attachedTo, int attachmentID, Vector2 attachOffset) : base(typeID, new Vector2(), 0, team)
		{
			Rotation             = rotation;
			AttachedTo           = attachedTo;
			AttachOffset         = attachOffset;
			AttachmentID         = attachmentID;
			AttachedToGlobalID   = attachedTo.GlobalID;
			AttachedTo.OnDeath  += Delete;
		}
		/// <summary>
		/// Serialize constructor
		/// </summary>
		public Cap(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{}
		/// <inheritdoc />
		public override Packet GetPacket()
		{
			Packet packet = base.GetPacket();
			packet.Add(AttachmentID, AttachedToGlobalID, AttachOffset.X, AttachOffset.Y);
			return packet;
		}

		/// <inheritdoc />
		public override void Update(GameTime gameTime)
		{
			if (AttachedTo == null) 
				FindAttached();
			base.Update(gameTime);
		}

		private void AttachedFound()
		{
			AttachedTo.OnDeath  += Delete;
			AttachedTo.Message("AttachedCapData", AttachmentID, this);
		}

		private void FindAttached()
		{
			AttachedTo = (Building)LocalGameObjectList.Find(AttachedToGlobalID);
			if (AttachedTo != null)
			{
				AttachedFound();
			}
		}
		/// <inheritdoc />
		public override double Receive(Packet packet)
		{
			double ret = base.Receive(packet);
			AttachmentID         = packet.GetInt();
			AttachedToGlobalID   = packet.GetInt();
			if (AttachedTo == null)
				FindAttached();
			AttachOffset         = new Vector2(packet.GetFloat(), packet.GetFloat());
			return ret;
		}

		/// <summary>
		/// Check if object is a type of cap based on what is registered a types ID.
		/// </summary>
		/// <param name="check"></param>
		/// <returns></returns>
		public static bool IsCap(GameObject check)
		{
			if (check != null)
				return (check.TypeID == IntakeCap.TypeID || check.TypeID == DispenserCap.TypeID);
			return false;
		}
	}
}
