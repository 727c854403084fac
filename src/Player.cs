/*
 * A player's id, given by the server, and a position, both fixed at construction.
 */
using Microsoft.Xna.Framework;

namespace GameLibrary
{
    public class Player
    {
        public int ID { get; }
        public Vector2 Position { get; }

        public Player(int id, Vector2 position)
        {
            ID = id;
            Position = position;
        }
    }
}
