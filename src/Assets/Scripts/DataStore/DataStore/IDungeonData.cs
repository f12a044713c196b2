/*
 * Contract of one dungeon run: seed, level, progress, hero and resources, plus collections of
 * inventory, floor items, purchases, doors, chests, gold, enemies, traps, breakables and
 * instances, each read through a count and an index and grown through an add method. Only
 * inventory allows insertion at a position, and only inventory and items allow removal. Rooms are
 * read by id instead of by index.
 */
namespace DataStore2
{
    public interface IDungeonData
    {
        int seed { get; set; }
        int level { get; set; }
        Progress progress { get; set; }
        IHeroData hero { get; set; }
        IResourceData resources { get; set; }

        void pack();
        void unpack();

        int inventoryCount { get; }
        IItemData inventory(int i);
        void addInventory(IItemData data);
        void insertInventory(int index, IItemData data);
        void removeInventory(IItemData data);

        int itemCount { get; }
        IItemData item(int i);
        void addItem(IItemData data);
        void removeItem(IItemData data);

        int purchaseCount { get; }
        string purchase(int i);
        void addPurchase(string name);

        int doorCount { get; }
        IDoorData door(int i);
        void addDoor(IDoorData data);

        int chestCount { get; }
        IChestData chest(int i);
        void addChest(IChestData data);

        int goldCount { get; }
        IGoldData gold(int i);
        void addGold(IGoldData data);

        int enemyCount { get; }
        IEnemyData enemy(int i);
        void addEnemy(IEnemyData data);

        int trapCount { get; }
        ITrapData trap(int i);
        void addTrap(ITrapData data);

        int breakableCount { get; }
        IBreakableData breakable(int i);
        void addBreakable(IBreakableData data);

        int instanceCount { get; }
        IInstanceData instance(int i);
        void addInstance(IInstanceData data);

        IRoomData room(int id);
        void addRoom(IRoomData data);
    }
}
