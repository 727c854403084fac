/*
 * A menu drawn beside a selected cap that lets the player swap the cap's type on its port.
 * Position, Rotation and Color are read from Modifying on each access, so Character retargets the
 * menu by setting Modifying. Number keys pick an index, Enter replaces the cap in the building's
 * Connected slot and closes the menu, and Escape just closes it.
 */
using GameLibrary.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameLibrary.Menus
{
#pragma warning disable 1591
	public class CapMenu : Menu
	{
		/// <summary>
		/// Seconds between flips of the selection marker.
		/// </summary>
		private const int MARKER_INTERVAL = 1;
		/// <summary>
		/// The menu sits 10 units from the cap, rotated with the cap.
		/// </summary>
		private static readonly Vector2 Offset = new Vector2(0, 10);
		public override int DrawLayerDepth { get; } = 100;
		public override Vector2 TextureCenter { get; } = new Vector2(12.5f, 3.5f);
		public CapMenu(Cap modifying, int selectedIndex = 0)
		{
			Modifying           = modifying;
			SelectedIndex       = selectedIndex;
		}
		public override bool IsStatic { get => false; }
		public Cap           Modifying     { get; set; }
		private bool         ShowMarker    { get; set; } = true;
		public override Vector2 Position
		{
			get => Modifying.Position + GameExtentions.Rotate(Offset, -Rotation);
		}
		/// <summary>
		/// -1 asks Update to restart the flash timer from the current time; HandleKey sets that
		/// value.
		/// </summary>
		private double LastInterval { get; set; }
		public override Color Color => Modifying.Team;
		public override void Draw(int scale, SpriteBatch spriteBatch, Vector2 cameraPos, GameWindow gameWindow)
		{
			bool forceFlash = false;
			Scale = scale;
			// Texture 0 hides the marker; otherwise the texture is SelectedIndex + 1, so index 1
			// draws texture 2.
			if (ShowMarker || forceFlash)
				CurrentTextureIndex = SelectedIndex + 1;
			else
				CurrentTextureIndex = 0;
			if (Modifying != null && Modifying.IsAlive)
				base.Draw(scale, spriteBatch, cameraPos, gameWindow);
		}
		public override void Update(GameTime gameTime)
		{
			if (LastInterval == -1)
				LastInterval = gameTime.TotalGameTime.TotalSeconds;
			if (gameTime.TotalGameTime.TotalSeconds - LastInterval > MARKER_INTERVAL)
			{
					ShowMarker   = !ShowMarker;
					LastInterval = gameTime.TotalGameTime.TotalSeconds;
			}
		}
		public override float Rotation  { get => Modifying.Rotation; }
		public override int   CurrentTextureIndex { get; protected set;}
		private int SelectedIndex { get; set; }
		public override void HandleKey(Keys key, KeyState keyState)
		{
			if (keyState == KeyState.Down)
			{
				if (key == Keys.D1) SelectedIndex = 0;
				if (key == Keys.D2) SelectedIndex = 1;
				if (key == Keys.D3) SelectedIndex = 2;
				// D1 and D2 also show the marker at once. LastInterval becomes -1, so the next
				// Update reseeds the timer and the marker stays lit a full interval.
				if (key == Keys.D1 || key == Keys.D2)
				{
					ShowMarker   = true;
					LastInterval = -MARKER_INTERVAL;
				}
				if (key == Keys.Enter)
				{
					Cap newCap;
					// Index 0 makes an intake cap and any other index a dispenser cap. Either
					// keeps the old cap's rotation, building, port and offset before the old cap
					// is deleted.
					if (SelectedIndex == 0)
						newCap             = new IntakeCap(Color, Modifying.Rotation, Modifying.AttachedTo, Modifying.AttachmentID, Modifying.AttachOffset);
					else
						newCap             = new DispenserCap(Color, Modifying.Rotation, Modifying.AttachedTo, Modifying.AttachmentID, Modifying.AttachOffset);
					Modifying.AttachedTo.Connected[Modifying.AttachmentID] = newCap;
					Modifying.Delete();
					Delete();
				}
				if (key == Keys.Escape)
					Delete();
			}
		}
		public override Texture2D[] Textures { get => _textures; }
		private static Texture2D[] _textures;
		public static void ClientLoad(ContentManager content)
		{
			// Four textures: a blank one plus one per selectable index 0 to 2.
			_textures = new Texture2D[4];

			_textures[0] = content.Load<Texture2D>(@"CapMenu\CapMenu0");
			_textures[1] = content.Load<Texture2D>(@"CapMenu\CapMenu1");
			_textures[2] = content.Load<Texture2D>(@"CapMenu\CapMenu2");
			_textures[3] = content.Load<Texture2D>(@"CapMenu\CapMenu3");
		}
	}
}
#pragma warning restore 1591
