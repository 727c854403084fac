/*
 * Pairs a name with any handler object; both are fixed when the item is built.
 */
namespace GameLibrary
{
    public struct Item
    {
        public string ItemName { get; }
        public object ItemHandler { get; }

        public Item(string itemName, object itemHandler)
        {
            ItemName = itemName;
            ItemHandler = itemHandler;
        }
    }
}
