/*
 * Splits the world into sectors. A Sector keeps the list of objects in it. SectorGrid holds a
 * square array of sectors whose index is the global sector position minus _firstSector. The client
 * fills a 30x30 window around its origin and the server a 2000x2000 grid from (0, 0). GetSector
 * turns a global position into an index and returns null outside the array.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace GameLibrary
{
    public class Sector
    {
        /// <summary>
        /// Global sector position
        /// </summary>
        public Point Position { get; }
        public List<GameObject> GameObjects { get; } = new List<GameObject>();

        public Sector(Point position)
        {
            Position = position;
        }

        public void AddGameObject(GameObject gameObject)
        {
            // Duplicates are not checked, so an object added twice keeps two entries and
            // RemoveGameObject takes out one of them.
            GameObjects.Add(gameObject);
        }

        public void RemoveGameObject(GameObject gameObject)
        {
            GameObjects.Remove(gameObject);
        }
    }

    public static class SectorGrid
    {
        public const int CLIENT_SIZE = 30; //the client's window of sectors around ClientSectorOrigin
        const int SERVER_SIZE = 2000; //global sector positions are about 1000 + position / 100

        public static Sector[,] Sectors { get; private set; }
        public static Point ClientSectorOrigin { get; private set; }
        static Point _firstSector; //global position of Sectors[0, 0]

        public static void ClientInit(Point clientSectorOrigin)
        {
            ClientSectorOrigin = clientSectorOrigin;
            // The window is centred on the origin: 1000 - 30 / 2 = 985, so it covers 985 to 1014.
            Fill(CLIENT_SIZE, clientSectorOrigin - new Point(CLIENT_SIZE / 2));
        }

        public static void ServerInit()
        {
            Fill(SERVER_SIZE, Point.Zero);
        }

        static void Fill(int size, Point firstSector)
        {
            // Each call replaces the whole grid and its origin; sectors from an earlier grid are
            // dropped.
            _firstSector = firstSector;
            Sectors = new Sector[size, size];
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    Sectors[x, y] = new Sector(firstSector + new Point(x, y));
        }

        /// <summary>
        /// Returns the sector at a global sector position, null outside the grid
        /// </summary>
        public static Sector GetSector(Point position)
        {
            // E.g. with the client origin (985, 985), position (990, 1003) gives index (5, 18).
            Point index = position - _firstSector;
            if (index.X < 0 || index.Y < 0 || index.X >= Sectors.GetLength(0) || index.Y >= Sectors.GetLength(1)) return null;
            return Sectors[index.X, index.Y];
        }
    }
}
