/*
 * Abstracts the storage of the game's data: factory methods return a new object of each data
 * contract, and the account, kingdom and dungeon operations report through optional callbacks,
 * success taking the resulting dungeon or user where there is one. CreateNextDungeon builds a
 * dungeon at a given level from a hero and the previous dungeon, with -1 as the default
 * seed_override, and ResetGame's keepShopUpgrades defaults to false.
 */
using System;
using DataStore2;

namespace DataStore
{
    public interface IDataStorage
    {
        IBreakableData CreateBreakable();
        IChestData CreateChest();
        IDoorData CreateDoor();
        IDungeonData CreateDungeon();
        IEnemyData CreateEnemy();
        IGoldData CreateGold();
        IHeroData CreateHero();
        IInstanceData CreateInstance();
        IItemData CreateItem();
        IResourceData CreateResources();
        IRoomData CreateRoom();
        ITrapData CreateTrap();

        void CreateUserAsync(string username, string password, System.Action success = null, System.Action error = null);
        void LoginAsync(string username, string password, System.Action success = null, System.Action error = null);
        void CreateKingdom(int seed, System.Action success = null, System.Action error = null);
        void CreateGame(Action<IDungeonData> success = null, System.Action error = null);
        void ResetGame(Action<IDungeonData> success = null, System.Action error = null, bool keepShopUpgrades = false);
        void CreateNextDungeon(IHeroData hdata, IDungeonData ddata_from, int level, Action<IDungeonData> success = null, System.Action error = null, int seed_override = -1);
        void UpdateDungeonAsync(IDungeonData ddata, System.Action success = null, System.Action error = null);
        void GetUserAsync(Action<IUserData> success = null, System.Action error = null);
        int GetHeroCount();
    }
}
