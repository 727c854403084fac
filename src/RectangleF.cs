using Microsoft.Xna.Framework;

namespace GameLibrary
{
    /// <summary>
    /// A box of a Hitbox: Position is its centre, offset from its GameObject.
    /// </summary>
    public struct RectangleF
    {
        public Vector2 Position { get; }
        public Vector2 Size { get; }
        public float Width { get => Size.X; }
        public float Height { get => Size.Y; }

        public RectangleF(float x, float y, float width, float height)
        {
            Position = new Vector2(x, y);
            Size = new Vector2(width, height);
        }
    }
}
