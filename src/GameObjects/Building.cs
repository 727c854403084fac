using System.Collections.Generic;
using GameLibrary.GameObjects.Buildings;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using GameLibrary.GameObjects.Projectiles;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Base class for all buildings
	/// </summary>
	public abstract class Building : GameObject
	{
		private float previousShot = 0;
		/// <summary>
		/// Connected game objects of building
		/// </summary>
		public GameObject[]      Connected           { get; set; }
		/// <summary>
		/// How much ammo building has
		/// </summary>
		public int               Ammo                { get; set; }
		/// <summary>
		/// Returns a list of connected gameObjects of a type
		/// </summary>
		public List<GameObject> GetConnectedOfType(int typeID)
		{
			List<GameObject> list = new List<GameObject>();
			foreach(GameObject check in Connected)
			{
				if (check != null && check.TypeID == typeID)
					list.Add(check);
			}
			return list;
		}
		/// <summary>
		/// Will Check for connected building on update
		/// </summary>
		protected bool              DoConnectionCheck   { get; set; } = true;
		/// <summary>
		/// List of all buildings in a connection chain (spirals out)
		/// </summary>
		public List<GameObject> ConnectionGroup { get; set;} = new List<GameObject>();
		/// <summary>
		/// Creates a new building instance
		/// </summary>
		public Building(Color team, Vector2 position, int typeID) : base(typeID, position, 0, team)
		{
			SetPorts();
			CreateCaps();
			OnDeath += RemoveConnections;
		}
		/// <summary>
		/// Recreates building from packet
		/// </summary>
		public Building(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{
			SetPorts();
			Connected = new GameObject[PortOffsets.Length];
			OnDeath += RemoveConnections;
		}
		/// <summary>
		/// Local 2d self-space offset from object's center (will rotate)
		/// If possible define these in constructor
		/// </summary>
		protected Vector2[] PortOffsets     { get; set; }
		/// <summary>
		/// Rotation of ports (in tandem with offsets) Enum available to u (DirectionValues)
		/// If possible define these in constructor
		/// </summary>
		protected float[]   PortRotation    { get; set; }
		/// <summary>
		/// Set your port variables here
		/// </summary>
		protected abstract void SetPorts();
		/// <summary>
		/// Creates the default Cap objects
		/// </summary>
		private void CreateCaps()
		{
			Connected = new GameObject[PortRotation.Length];
			for (int i = 0; i < PortRotation.Length; i++)
			{
				Connected[i] = new IntakeCap(Team, PortRotation[i], this, i, PortOffsets[i]);
			}
		}

		/// <inheritdoc />
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			if (DoConnectionCheck)
				CheckConnections();
		}

		internal void DispenseFromCaps(GameTime gameTime)
		{
			if (Net.ServerSide && gameTime.TotalGameTime.TotalSeconds-previousShot > .5)
			{
				List<GameObject> dispenserCaps = GetConnectedOfType(DispenserCap.TypeID);
				if (dispenserCaps.Count > 0 && Ammo >= dispenserCaps.Count)
				{
					for (int i = 0; i < dispenserCaps.Count; i++)
					{
						new GameLibrary.GameObjects.Projectiles.PackageProjectile(Team, dispenserCaps[i].Direction,
							dispenserCaps[i].Position);
						Ammo--;
					}

					Refresh();
				}

				previousShot = (float)gameTime.TotalGameTime.TotalSeconds;
			}
		}
		/// <summary>
		/// Check if any units are on the connectors, connect them.
		/// </summary>
		public virtual void CheckConnections()
		{
			DoConnectionCheck = false;
			NetLogger.Log("Checking "+GlobalID);
			foreach(Sector sector in SurroundingSectors)
			{
				if (sector != null)
				{
					for (int j = 0; j < sector.GameObjects.Count; j++)
						CheckForBuilding(sector.GameObjects[j]);
				}
				else
					DoConnectionCheck = true;
			}
			for (int i = 0; i < Connected.Length; i++)
			{
				if (Connected[i] == null || !Connected[i].IsAlive)
				{
					DoConnectionCheck = true;
					NetLogger.Log("CheckRequest");
				}
			}
		}

		private void CheckForBuilding(GameObject check)
		{
			if (check == this)
				return;
			for (int i = 0; i < Connected.Length; i++)
			{
				if (check != null && check.IsAlive && check != Connected[i] && 
					(check.Position - (Position + PortOffsets[i]+GameObject.ToDirection(PortRotation[i])*6)).LengthSquared() < 1)
				{
					if (check.GetType().IsSubclassOf(typeof(Building)))
						ConnectBuilding(i, check);
				}
				if (Net.ServerSide && Connected[i] != null && !Connected[i].IsAlive)
					Connected[i] = new IntakeCap(Team, PortRotation[i], this, i, PortOffsets[i]);
			}
		}

		private void ConnectBuilding(int id, GameObject check)
		{
			if (Cap.IsCap(Connected[id]))
				Connected[id].Delete();
			Connected[id]     = check;
			Building building = Connected[id] as Building;
			ConnectionGroup   = building.ConnectionGroup;
			if (!ConnectionGroup.Contains(this))
				ConnectionGroup.Add(this);
			NetLogger.Log("ConnectedBuilding "+check.GlobalID);
			building.DoConnectionCheck = true;
		}

		private void RemoveConnections()
		{
			for (int i = 0; i < Connected.Length; i++)
			{
				if (Connected[i] != null && Connected[i].GetType().IsSubclassOf(typeof(Building)))
				{
					Building building = (Building) Connected[i];
					building.DoConnectionCheck = true;
				}
			}
		}
		/// <inheritdoc />
		public override double Receive(Packet packet)
		{
			double ret = base.Receive(packet);
			Ammo = packet.GetInt();
			return ret;
		}
		/// <inheritdoc />
		public override Packet GetPacket()
		{
			Packet packet = base.GetPacket();
			packet.Add(Ammo);
			return packet;
		}

		public override void Message(string type, params object[] data)
		{
			if (type == "AttachedCapData")
			{
				Connected[(int)data[0]] = (Cap)data[1];
				DoConnectionCheck     = true;
			}
		}
	}
}
