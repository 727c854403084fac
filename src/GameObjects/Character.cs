/*
 * A player-controlled object that turns keyboard input into movement, facing, firing, building
 * placement and docking at the caps on a building's ports. KeyDown and KeyUp are the entry points:
 * movement, facing and shift keys call Refresh, Space fires, and G opens a BuildMenu whose
 * OnDelete callback places the chosen building. Every key then reaches HandleCapControls. Docking
 * relies on OnCollosion recording the nearest IntakeCap, and Update resets the search distance
 * afterwards. While docked, G selects the cap opposite the docked one and opens a CapMenu, Left
 * and Right move the selection around the building's caps, and Update blinks the selected cap.
 */
using GameLibrary.GameObjects.Buildings;
using GameLibrary.GameObjects.Projectiles;
using GameLibrary.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NetworkingLibrary;

namespace GameLibrary.GameObjects
{
	/// <summary>
	/// Player Controlled character object.
	/// </summary>
	public class Character : GameObject
	{
		private bool _attachedToCap = false;
		private const float SHIFT_SPEED  = 20;
		private const float NORMAL_SPEED = 100;
		private const float DOCKING_DISTANCE_SQUARED = 100; //a cap can be docked at within this squared distance
		/// <summary>
		/// -1 means the blink timer is not yet seeded; the first Update replaces it with the
		/// current game time.
		/// </summary>
		private double      _modifyingInterval = -1f;
		/// <summary>
		/// Only an IntakeCap closer than this squared distance (under 10 units away) can become
		/// _attachedCap. Update resets the distance each cycle, but _attachedCap keeps the last cap
		/// chosen.
		/// </summary>
		private float _closestCap            = DOCKING_DISTANCE_SQUARED;
		/// <summary>
		/// The nearest intake cap seen in collisions; Interact docks onto it only if the character
		/// is still colliding with it.
		/// </summary>
		private IntakeCap    _attachedCap;
		/// <summary>
		/// The cap selected for replacement in the cap menu; it blinks while ModifyingCaps is true.
		/// </summary>
		private Cap          _modifiedCap;
		private CapMenu      _capMenu;
		private BuildMenu    _buildMenu;
		private static SoundEffect _attachSound;
		private static Texture2D   _characterTexture;
		/// <summary>
		/// Gates Move and Rotate. It defaults to false, is cleared on docking, and is set again on
		/// undocking and when the build menu closes.
		/// </summary>
		public bool          CanMove { get; set; }
		/// <summary>
		/// The player this character is belongs to.
		/// </summary>
		public Player Player     { get; }
		/// <inheritdoc />
		public override bool      FastRefresh    { get; } = true;
		/// <summary>
		/// Is Player attached to cap?
		/// </summary>
		public bool AttachedToCap
		{
			get => _attachedToCap;
			private set => _attachedToCap = value;
		}
		/// <inheritdoc />
		public override Hitbox  Collider       { get; protected set; } = new Hitbox(new RectangleF(0, 1.5f, 7, 9));
		/// <inheritdoc />
		public override float   Health         { get; set; }           = 100;
		/// <inheritdoc />
		public override float   DrawLayerDepth { get; } = 100;
		/// <summary>
		/// Creates a Character object.
		/// isLocalPlayer should be calculated on creation and applied here.
		/// </summary>
		public Character(Color team, Player player, Vector2 position, bool IsLocalPlayer) : base(TypeID, position, 0, team, IsLocalPlayer)
		{
			TextureCenter       = new Vector2(3.5f, 5.5f);
			CompensateLatency   = false;
			this.Player         = player;
			Refresh();
			IsInitialized       = true;
		}
		/// <summary>
		/// Serialize constructor
		/// </summary>
		public Character(int globalID, int typeID, Packet packet) : base(globalID, typeID, packet)
		{
			TextureCenter       = new Vector2(3.5f, 5.5f);
			CompensateLatency   = false;
			// Only the player ID travels in the packet, read back after the base fields that
			// GetPacket writes before it; position starts at zero.
			Player              = new Player(packet.GetInt(), new Vector2());
			IsInitialized       = true;
		}
		/// <summary>
		/// Moves character based on WASD keys.
		/// </summary>
		/// <param name="keyState"></param>
		/// <param name="gameTime"></param>
		public void Move(KeyboardState keyState, GameTime gameTime)
		{
			// Each held key overwrites one axis of Speed. If opposite keys are both held, the
			// later check wins, so S beats W and A beats D. With W and S down, Y becomes 100 and
			// then -100.
			if (CanMove)
			{
				if (keyState.IsKeyDown(Keys.LeftShift))
				{
					if (keyState.IsKeyDown(Keys.W))
						Speed = new Vector2(Speed.X, SHIFT_SPEED);
					if (keyState.IsKeyDown(Keys.D))
						Speed = new Vector2(SHIFT_SPEED, Speed.Y);
					if (keyState.IsKeyDown(Keys.S))
						Speed = new Vector2(Speed.X, -SHIFT_SPEED);
					if (keyState.IsKeyDown(Keys.A))
						Speed = new Vector2(-SHIFT_SPEED, Speed.Y);
				}
				else
				{
					if (keyState.IsKeyDown(Keys.W))
						Speed = new Vector2(Speed.X, NORMAL_SPEED);
					if (keyState.IsKeyDown(Keys.D))
						Speed = new Vector2(NORMAL_SPEED, Speed.Y);
					if (keyState.IsKeyDown(Keys.S))
						Speed = new Vector2(Speed.X, -NORMAL_SPEED);
					if (keyState.IsKeyDown(Keys.A))
						Speed = new Vector2(-NORMAL_SPEED, Speed.Y);
				}

				// An axis with neither of its keys held is zeroed, so releasing keys stops motion
				// on that axis.
				if (!keyState.IsKeyDown(Keys.W) && !keyState.IsKeyDown(Keys.S))
					Speed = new Vector2(Speed.X, 0);
				if (!keyState.IsKeyDown(Keys.D) && !keyState.IsKeyDown(Keys.A))
					Speed = new Vector2(0, Speed.Y);
			}
		}
		/// <summary>
		/// Rotate Player object using arrow keys.
		/// </summary>
		/// <param name="key"></param>
		public void Rotate(Keys key)
		{
			if (CanMove)
			{
				// Facing is in degrees, clockwise from up. While docked, CanMove is false, so
				// arrow keys only drive cap selection.
				if (key == Keys.Up)
					Rotation  = 0;
				if (key == Keys.Right)
					Rotation = 90;
				if (key == Keys.Down)
					Rotation = 180;
				if (key == Keys.Left)
					Rotation = 270;
			}
		}
		/// <summary>
		/// Uses Projectile to attack in front of player.
		/// </summary>
		public void Fire()
		{
			new DamageProjectile(Team, Direction, Position);
		}
		/// <summary>
		/// Places a building on client machine.
		/// </summary>
		public void Place(int typeID, Vector2 roundedPos, float rotation)
		{
			// Any object already at the exact rounded position blocks placement. The one exception
			// is a junction placed on a junction: the old one is deleted, and the new one gets the
			// swap flag and the menu rotation. Otherwise rotation is 0. Type IDs other than
			// Junction and Fabricator place nothing.
			bool swap  = false;
			GameObject swapping = null;
			foreach (GameObject check in GameObject.LocalGameObjectList.GameObjects)
			{
				if (check != null && check != this && check.Position == roundedPos)
				{
					if (typeID == Junction.TypeID && check.TypeID == Junction.TypeID)
					{
						swap     = true;
						swapping = check;
						break;
					}
					return;
				}
			}
			if (swap)
				swapping.Delete();
			if (typeID == Junction.TypeID)
				new Junction(Team, roundedPos, swap, swap ? rotation : 0);
			if (typeID == Fabricator.TypeID)
				new Fabricator(Team, roundedPos);
		}
		/// <summary>
		/// Interacts with caps.
		/// </summary>
		public void Interact()
		{
			// Docking needs a remembered cap that is still touching. While docked, any F press
			// undocks instead.
			if (!AttachedToCap && _attachedCap != null && IsColliding(_attachedCap))
				AttachToCap();
			else if (AttachedToCap)
				DetachFromCap();
		}

		private void AttachToCap()
		{
			// The character sits at offset (0,5) rotated by the cap's rotation and faces back
			// toward the cap, 180 degrees from the cap's facing.
			Position            = _attachedCap.Position + GameExtentions.Rotate(new Vector2(0, 5), -_attachedCap.Rotation);
			Rotation            = _attachedCap.Rotation - 180;
			AttachedToCap       = true;
			// Each dock adds 5 ammo to the cap's building, and Refresh on the building is called
			// to propagate it.
			_attachedCap.AttachedTo.Ammo     += 5;
			_attachedCap.AttachedTo.Refresh();
			CanMove = false;
			// The docked character copies the cap's speed, which is its building's speed.
			Speed               = _attachedCap.Speed;
			Refresh();
			_attachSound.Play();
		}

		private void DetachFromCap()
		{
			AttachedToCap = false;
			ModifyingCaps = false;
			CanMove = true;
			// The blink may have left the selected cap hidden, so it is shown again before the
			// menu goes.
			if (_modifiedCap != null)
				_modifiedCap.IsVisible = true;
			if (_capMenu != null)
			{
				_capMenu.Delete();
				_capMenu = null;
			}

		}

		/// <summary>
		/// True while a CapMenu selection is active; it enables the blink in Update and the Left
		/// and Right handling.
		/// </summary>
		private bool        ModifyingCaps   { get; set; }
		/// <summary>
		/// Call this function on each key holdown.
		/// </summary>
		/// <param name="key"></param>
		public void KeyDown(Keys key)
		{
			Rotate(key);
			if (key == Keys.Up || key == Keys.Right || key == Keys.Down || key == Keys.Left)
				Refresh();
			if (key == Keys.W || key == Keys.A || key == Keys.S || key == Keys.D)
				Refresh();
			if (key == Keys.LeftShift)
				Refresh();
			if (key == Keys.Space)
				Fire();
			// The build menu opens only when no menu is open and the character is not docked.
			// While docked, G is handled by HandleCapControls instead. A SelectedTypeID of -1
			// means nothing was chosen, so closing the menu just re-enables movement.
			if (key == Keys.G && _buildMenu == null && !AttachedToCap && _capMenu == null)
			{
				_buildMenu   = new BuildMenu(Team);
				_buildMenu.OnDelete += () =>
				{
					if (BuildMenu.SelectedTypeID != -1)
						Place(BuildMenu.SelectedTypeID, BuildMenu.RoundedCursorPosition, _buildMenu.ModificationRotation);
					_buildMenu = null;
					CanMove = true;
				};
			}
			HandleCapControls(key);
		}
		/// <summary>
		/// Call this function on key up.
		/// </summary>
		/// <param name="key"></param>
		public void KeyUp(Keys key)
		{
			if (key == Keys.W || key == Keys.S || key == Keys.A || key == Keys.D)
				Refresh();
			if (key == Keys.LeftShift)
				Refresh();
		}

		private void HandleCapControls(Keys key)
		{
			// F is ignored while the build menu is open.
			if (key == Keys.F && _buildMenu == null)
				Interact();

			/*
			 * On G, select the cap opposite the attached one and open the menu
			 */
			if (key == Keys.G && AttachedToCap || key == Keys.Escape)
			{
				// Escape never opens the menu; it only closes one if modifying.
				if (!ModifyingCaps && key != Keys.Escape)
				{
					// The opposite port is half the port count further on, wrapped. With 4 ports,
					// docking at 1 gives 3, and docking at 3 gives 5 - 4 = 1. The menu opens only
					// if that slot holds a cap rather than a connected building.
					int findCap = _attachedCap.AttachmentID + _attachedCap.AttachedTo.Connected.Length/2;
					if (findCap >= _attachedCap.AttachedTo.Connected.Length)
						findCap -= _attachedCap.AttachedTo.Connected.Length;
					if (Cap.IsCap(_attachedCap.AttachedTo.Connected[findCap]))
					{
						_modifiedCap = (Cap)_attachedCap.AttachedTo.Connected[findCap];
						ModifyingCaps       = true;
						CreateCapMenu(0);
					}
				}
				else if (ModifyingCaps)
				{
					DeleteCapMenu();
				}
			}
			/*
			 * When in cap modification mode, Left to select previous, Right to select next.
			 */
			if (key == Keys.Left && ModifyingCaps)
			{
				Building attached        = _modifiedCap.AttachedTo;
				// The search steps back with wraparound and skips slots holding buildings. With 4
				// ports at index 0 it starts at 3. The previous cap is made visible because the
				// blink may have hidden it.
				int      nextSelection   = _modifiedCap.AttachmentID - 1;
				if (nextSelection < 0)  nextSelection += attached.Connected.Length;
				while (!Cap.IsCap(attached.Connected[nextSelection]))
				{
					nextSelection--;
					if (nextSelection < 0)  nextSelection += attached.Connected.Length;
				}

				_modifiedCap.IsVisible  = true;
				_modifiedCap       = (Cap)attached.Connected[nextSelection];
				UpdateCapMenu();
			}
			if (key == Keys.Right && ModifyingCaps)
			{
				Building attached        = _modifiedCap.AttachedTo;
				// Same as Left but forward: from the last index it wraps to 0.
				int      nextSelection   = _modifiedCap.AttachmentID + 1;
				if (nextSelection >= attached.Connected.Length) nextSelection -= attached.Connected.Length;
				while (!Cap.IsCap(attached.Connected[nextSelection]))
				{
					nextSelection++;
					if (nextSelection >= attached.Connected.Length) nextSelection -= attached.Connected.Length;
				}

				_modifiedCap.IsVisible  = true;
				_modifiedCap       = (Cap)attached.Connected[nextSelection];
				UpdateCapMenu();
			}
		}

		private void CreateCapMenu(int index = 0)
		{
			_capMenu = new CapMenu(_modifiedCap, index);
			// Cleanup is run here as well, so a menu that closes itself through Enter or Escape
			// leaves the selection state consistent.
			_capMenu.OnDelete += () =>
			{
				_capMenu = null;
				if (_modifiedCap != null)
					_modifiedCap.IsVisible = true;
				ModifyingCaps = false;
				_modifiedCap = null;
			};
		}

		private void DeleteCapMenu()
		{
			_modifiedCap.IsVisible    = true;
			ModifyingCaps = false;
			_modifiedCap  = null;
			if (_capMenu != null)
			{
				_capMenu.Delete();
				_capMenu = null;
			}
		}

		private void UpdateCapMenu()
		{
			// The menu follows the new selection because CapMenu reads its position, rotation and
			// color from Modifying.
			_capMenu.Modifying = _modifiedCap;
		}
		/// <inheritdoc />
		protected override void OnCollosion(GameObject collider)
		{
			base.OnCollosion(collider);
			// Only client-side collisions with intake caps count. If caps at squared distances 64
			// and 36 collide in one cycle, the one at 36 is kept. A cap at 144 is ignored.
			if (Net.ClientSide && collider.TypeID == IntakeCap.TypeID)
			{
				if ((collider.Position-Position).LengthSquared() < _closestCap)
				{
					_attachedCap  = (IntakeCap)collider;
					_closestCap   = (collider.Position-Position).LengthSquared();
				}
			}
		}

		/// <summary>
		/// Call this every update cycle
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (_modifyingInterval == -1)
				_modifyingInterval = gameTime.TotalGameTime.TotalSeconds;
			// On the client, the selected cap's visibility toggles every half second while
			// modifying.
			if (Net.ClientSide && ModifyingCaps && gameTime.TotalGameTime.TotalSeconds - _modifyingInterval > .5)
			{
				if (_modifiedCap != null)
				{
					_modifyingInterval = gameTime.TotalGameTime.TotalSeconds;
					_modifiedCap.IsVisible = !_modifiedCap.IsVisible;
				}
			}
			base.Update(gameTime);
			// Resetting after the base update makes the next cycle's collisions compete afresh
			// within docking range.
			_closestCap  = DOCKING_DISTANCE_SQUARED;
		}
		/// <inheritdoc />
		public override Packet GetPacket()
		{
			Packet packet = base.GetPacket();
			packet.Add(Player.ID);
			return packet;
		}
		/// <inheritdoc />
		public override double Receive(Packet packet)
		{
			return base.Receive(packet);
		}
		/// <inheritdoc />
		protected override bool CanCollideWith(GameObject check)
		{
			// Intake caps are made collidable so OnCollosion can see them for docking.
			return base.CanCollideWith(check) || check.TypeID == IntakeCap.TypeID;
		}
		/// <summary>
		/// Globally unique typeID of character (don't change after).
		/// </summary>
		public static int TypeID { get; private set; }
		/// <summary>
		/// Initiates the static type of the object.
		/// </summary>
		public static void Init(int typeID)
		{
			// The constructor passes this TypeID to the base, so Init must run before any
			// character is created.
			TypeID = typeID;
		}
		/// <inheritdoc />
		public override Texture2D Texture { get => _characterTexture; }
		/// <summary>
		/// Preloads textures and sounds for character.
		/// </summary>
		public static void ClientLoad(ContentManager content)
		{
			// Must run before Texture is drawn or a dock plays the attach sound.
			_characterTexture  = content.Load<Texture2D>("Character");
			_attachSound       = content.Load<SoundEffect>("AttachSound");
		}
	}
}
