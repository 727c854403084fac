using GameLibrary;
using Microsoft.Xna.Framework;
using NetworkingLibrary;
using System;
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// What the client and the server do alike with the objects of the local GameObjectList.
    /// </summary>
    public static class World
    {
        /// <summary>
        /// The GameObjectData message of an object
        /// </summary>
        public static Packet Data(GameObject gameObject)
        {
            return new Packet(Net.PacketType.GameObjectData, gameObject.GetPacket());
        }

        /// <summary>
        /// Hands a GameObjectData message to its object, creates the object if it is unknown, and deletes it for type id -1.
        /// </summary>
        /// <returns>The object that was received or created, null if it was deleted</returns>
        public static GameObject Receive(Packet packet)
        {
            int globalID = packet.GetInt();
            int typeID = packet.GetInt();
            GameObject gameObject = Net.LocalGameObjectList.Find(globalID);
            if (typeID == -1)
            {
                gameObject?.Delete();
                return null;
            }
            if (gameObject == null)
                return (GameObject)Activator.CreateInstance(GameObject.GetGameObjectType(typeID), new object[] { globalID, typeID, packet });
            if (gameObject.IsAlive)
                gameObject.Receive(packet);
            return gameObject;
        }

        /// <summary>
        /// Updates every live object, then takes the dead ones out of the list and out of their sector.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            List<GameObject> gameObjects = Net.LocalGameObjectList.GameObjects;
            for (int i = 0; i < gameObjects.Count; i++)
                if (gameObjects[i] != null && gameObjects[i].IsAlive)
                    gameObjects[i].Update(gameTime);
            for (int i = 0; i < gameObjects.Count; i++)
                if (gameObjects[i] != null && !gameObjects[i].IsAlive)
                {
                    gameObjects[i].CurrentSector?.RemoveGameObject(gameObjects[i]);
                    Net.LocalGameObjectList.Remove(gameObjects[i]);
                }
        }
    }
}
