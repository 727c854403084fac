/*
 * Menu that shows a building at the grid point under the mouse. Each update converts the pointer
 * to world space, snaps it to the 11-unit grid and adds the selected building's place offset. Keys
 * 1 and 2 switch between junction and fabricator, and R turns the placement by 90 degrees. A left
 * click fixes the position and closes the menu, while a right click or Escape sets SelectedTypeID
 * to -1 and closes it.
 */
using GameLibrary.GameObjects.Buildings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace GameLibrary.Menus
{
#pragma warning disable 1591
	public class BuildMenu : Menu
	{
		private const int GRID = 11; //the buildings' ports meet on this grid
		public static int     SelectedTypeID        { get; private set; }
		public static Vector2 RoundedCursorPosition { get; private set; }
		public float          ModificationRotation  { get; private set; }
		public override int DrawLayerDepth { get; } = 100;
		public override bool IsStatic { get => false; }
		public override int CurrentTextureIndex { get; protected set; }
		public override Texture2D[] Textures { get => new[] { Junction.JunctionTexture, Fabricator.FabricatorTexture }; }
		public override Vector2 TextureCenter { get => CurrentTextureIndex == 0 ? Junction.TextureCenterS : Fabricator.TextureCenterS; }
		public override Vector2 Position { get => RoundedCursorPosition; }
		public BuildMenu(Color team)
		{
			Color          = team;
			SelectedTypeID = Junction.TypeID;
		}
		public override void Draw(int scale, SpriteBatch spriteBatch, Vector2 cameraPos, GameWindow gameWindow)
		{
			Scale = scale;
			base.Draw(scale, spriteBatch, cameraPos, gameWindow);
		}
		public override void Update(GameTime gameTime)
		{
			UpdateCursor();
		}
		private void UpdateCursor()
		{
			// Offset from the window centre divided by the scale; at scale 4 in an 800x480 window,
			// a pointer at (500, 240) gives (25, 0).
			Vector2 cursor = (Mouse.GetState().Position.ToVector2() - ClientWindow.ClientBounds.Size.ToVector2() / 2) / Scale;
			// Screen y grows downwards and world y upwards, hence the flip.
			Vector2 world  = Net.ClientCameraPosition + new Vector2(cursor.X, -cursor.Y);
			// With the camera at (0, 0), x = 25 rounds to 2 grid steps, giving 22, before the
			// place offset is added.
			RoundedCursorPosition = new Vector2((float)Math.Round(world.X / GRID), (float)Math.Round(world.Y / GRID)) * GRID
				+ (CurrentTextureIndex == 0 ? Junction.PlaceOffset : Fabricator.PlaceOffset);
		}
		public override void HandleKey(Keys key, KeyState keyState)
		{
			if (keyState == KeyState.Down)
			{
				if (key == Keys.D1) CurrentTextureIndex = 0;
				if (key == Keys.D2) CurrentTextureIndex = 1;
				if (key == Keys.D1 || key == Keys.D2)
					SelectedTypeID = CurrentTextureIndex == 0 ? Junction.TypeID : Fabricator.TypeID;
				if (key == Keys.R)
					ModificationRotation = (ModificationRotation + 90) % 360;
				if (key == Keys.Escape)
					RightClick();
			}
		}
		public override void LeftClick()
		{
			// Recomputes the cursor so the position matches the pointer at the moment of the
			// click, then closes while keeping the selected type.
			UpdateCursor();
			Delete();
		}
		public override void RightClick()
		{
			// -1 marks that nothing is selected, so nothing is placed when the menu closes.
			SelectedTypeID = -1;
			Delete();
		}
	}
}
#pragma warning restore 1591
