/*
 * Base class for on-screen menu elements that add themselves to a shared static list and draw one
 * of several textures. ClientInit must run before any menu is built, because it stores the window
 * and the list and calls each subclass's static ClientLoad. A menu's position in the list is its
 * LocalID, and Delete sets that entry to null rather than removing it, so later indices stay
 * valid.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameLibrary
{
    public abstract class Menu
    {
        public abstract Vector2 Position { get; }
        public abstract Texture2D[] Textures { get; }
        public abstract int CurrentTextureIndex { get; protected set; }
        int LocalID { get; }
        public virtual float Rotation { get; set; }
        public static GameWindow ClientWindow { get; private set; }
        public virtual int Scale { get; set; } = 1;
        public abstract int DrawLayerDepth { get; }
        public virtual Color Color { get; set; } = Color.White;
        public abstract bool IsStatic { get; }
        public abstract Vector2 TextureCenter { get; }

        public Menu()
        {
            // The ID is the list length at creation, which holds only because entries are set to
            // null and never removed.
            LocalID = ClientMenus.Count;
            ClientMenus.Add(this);
        }

        /// <summary>
        /// Static menus ignore the camera and stay fixed on screen. Scaling uses the Scale
        /// property, flips the Y-up position, centres it in the window and adds a half pixel for
        /// odd scales.
        /// </summary>
        public virtual void Draw(int scale, SpriteBatch spriteBatch, Vector2 cameraPos, GameWindow gameWindow)
        {
            if (IsStatic) cameraPos = new Vector2();

            spriteBatch.Draw(Textures[CurrentTextureIndex], new Vector2((int)Math.Round((Position.X - cameraPos.X) * Scale) + (Scale % 2 == 0 ? 0 : .5f), (int)Math.Round((-Position.Y + cameraPos.Y) * Scale) + (Scale % 2 == 0 ? 0 : .5f)) + gameWindow.ClientBounds.Size.ToVector2() / 2, null, Color, (Rotation / 180f) * (float)Math.PI, TextureCenter, new Vector2(Scale), SpriteEffects.None, DrawLayerDepth / 1000f);
        }

        public virtual void Update(GameTime gameTime)
        {

        }

        public virtual void HandleKey(Keys key, KeyState keyState)
        {

        }

        public virtual void LeftClick()
        {

        }

        public virtual void RightClick()
        {

        }

        /// <summary>
        /// Subclasses without a public static ClientLoad are skipped.
        /// </summary>
        public static void ClientInit(List<Menu> menus, Microsoft.Xna.Framework.Content.ContentManager contentManager, GameWindow window)
        {
            ClientWindow = window;
            ClientMenus = menus;
            Type[] allTypes = Assembly.GetAssembly(typeof(Menu)).GetTypes();
            foreach (Type tempType in allTypes)
            {
                if (tempType.IsSubclassOf(typeof(Menu)))
                {
                    MethodInfo clientLoad = tempType.GetMethod("ClientLoad");
                    if (clientLoad != null)
                    {
                        clientLoad.Invoke(null, new object[] { contentManager });
                    }
                }
            }
        }

        
        /// <summary>
        /// OnDelete runs before the slot is cleared.
        /// </summary>
        public void Delete()
        {
            OnDelete();
            ClientMenus[LocalID] = null;
        }

        public delegate void MenuEvent();
        /// <summary>
        /// Starts as an empty delegate, so Delete can invoke it without a null check.
        /// </summary>
        public MenuEvent OnDelete = delegate () { };

        public static List<Menu> ClientMenus { get; private set; }
    }
}
