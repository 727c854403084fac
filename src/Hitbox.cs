/*
 * Holds the rectangles that IsColliding tests against another object's boxes.
 */
using Microsoft.Xna.Framework;

namespace GameLibrary
{
    public class Hitbox
    {
        public RectangleF[] Boxes { get; }

        public Hitbox(params RectangleF[] boxes)
        {
            Boxes = boxes;
        }
    }
}
