/*
 * Keeps one player's save in a single binary file, user.bin, under Unity's persistent data path,
 * and serves it through IDataStorage. LoginAsync loads the file into CurrentUser and LogOut clears
 * it. CreateKingdom, CreateGame, ResetGame, CreateNextDungeon and UpdateDungeonAsync wrap
 * CurrentUser in a LocalUserData, change it, rewrite the whole file, and then call their success
 * or error callback before returning. The private CreateNew* helpers take empty records from the
 * public Create* factories and fill in starting values. New dungeon seeds are derived from the
 * user seed and the current hero count.
 */
using DataStore;
using LocalDataStore;
using System;
using System.IO;
using UnityEngine;

namespace DataStore2
{
    public partial class LocalDS : IDataStorage
    {
        /// <summary>
        /// Loaded save of the logged-in user; null means no one is logged in. LoginAsync fills it,
        /// LogOut clears it, GetHeroCount returns -1 while it is null, and every save path wraps it
        /// in a new LocalUserData before writing.
        /// </summary>
        private UserData CurrentUser;
        public LocalDS()
        {
        }

        /// <summary>
        /// Each public Create method passes null to the matching Local*Data constructor and returns
        /// the new record; the private CreateNew* helpers below fill in starting values.
        /// </summary>
        public IBreakableData CreateBreakable()
        {
            return new LocalBreakableData(null);
        }

        public IChestData CreateChest()
        {
            return new LocalChestData(null);
        }

        public IDoorData CreateDoor()
        {
            return new LocalDoorData(null);
        }

        public IDungeonData CreateDungeon()
        {
            return new LocalDungeonData(null);
        }

        public IEnemyData CreateEnemy()
        {
            return new LocalEnemyData(null);
        }

        public IGoldData CreateGold()
        {
            return new LocalGoldData(null);
        }

        public IHeroData CreateHero()
        {
            return new LocalHeroData(null);
        }

        public IInstanceData CreateInstance()
        {
            return new LocalInstanceData(null);
        }

        public IItemData CreateItem()
        {
            return new LocalItemData(null);
        }

        public IResourceData CreateResources()
        {
            return new LocalResourceData(null);
        }

        public IRoomData CreateRoom()
        {
            return new LocalRoomData(null);
        }

        public ITrapData CreateTrap()
        {
            return new LocalTrapData(null);
        }

        private IResourceData CreateNewResources(IUserData udata)
        {
            IResourceData resources = CreateResources();
            resources.gold = 0;
            resources.gems = 0;
            // A new account starts with the Shop upgrade at level 1, and ResetGame puts the same
            // default back when shop upgrades are not kept.
            resources.addUpgrade(UpgradeType.Shop, 1);
            resources.levelUnlocked = 0;
            return resources;
        }

        private IHeroData CreateNewHero(IUserData udata)
        {
            IHeroData hero = CreateHero();
            hero.level = 1;
            hero.hitpoints = -1; //max hp
            hero.mana = -1;    //max mana
            return hero;
        }

        /// <summary>
        /// The level defaults to 0; CreateKingdom asks for 1 and CreateNextDungeon passes the
        /// caller's level.
        /// </summary>
        private IDungeonData CreateNewDungeon(IUserData udata, int level = 0)
        {
            IDungeonData dungeon = CreateDungeon();
            // The seed scales with the hero count read at this moment, so udata.seed must already
            // be set. For example, seed 500 and heroCount 2 give 500 * 3 = 1500. Very large
            // products wrap around in int arithmetic.
            dungeon.seed = udata.seed * (1 + udata.heroCount);
            dungeon.level = level;
            dungeon.progress = Progress.Initialized;

            return dungeon;
        }

        /// <summary>
        /// Only prepares the save file and ignores the credentials; the callbacks run synchronously
        /// before the method returns.
        /// </summary>
        public void CreateUserAsync(string username, string password, System.Action success = null, System.Action error = null)
        {
            string path = Application.persistentDataPath + "/user.bin";
            if (File.Exists(path))
            {
                Debug.LogWarning("Overwriting existing user data!");
            }
            try
            {
                // File.Create truncates any existing user.bin to zero bytes. Dispose releases the
                // handle at once so later serializeToFile calls can open the file.
                File.Create(path).Dispose();
                if (success != null)
                {
                    success();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        public void LoginAsync(string username, string password, System.Action success = null, System.Action error = null)
        {
            // A second login does not reload the file: it keeps the user already in memory and
            // still reports success.
            if (CurrentUser != null)
            {
                Debug.LogWarning("User is aleardy logged in!");
                if (success != null) success();
                return;
            }

            string path = Application.persistentDataPath + "/user.bin";

            if (File.Exists(path))
            {
                try
                {
                    // On success the whole save is replaced by the file's contents. A failed
                    // deserialize leaves CurrentUser null and calls error.
                    CurrentUser = Serialization.deserializeFromFile<UserData>(path);
                    if (success != null)
                    {
                        success();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Exception occured:\n" + ex);
                    if (error != null) error();
                }
            }
            else
            {
                Debug.LogError("Could not find save file!");
                if (error != null) error();
            }
        }

        public void LogOut()
        {
            //clear the data and reset everything for a new user
            CurrentUser = null;
        }

        /// <summary>
        /// Builds a fresh save with resources, a first hero and a level-1 dungeon, then writes it
        /// to user.bin. It does not assign CurrentUser itself.
        /// </summary>
        public void CreateKingdom(int seed, System.Action success = null, System.Action error = null)
        {
            LocalUserData udata = new LocalUserData(CurrentUser);
            // A seed of 0 or below is replaced by a value from PseudoRandom._instance.Next(10,
            // 10000). The seed is set before CreateNewDungeon because the dungeon seed is derived
            // from it.
            udata.seed = seed <= 0 ? PseudoRandom._instance.Next(10, 10000) : seed;

            IResourceData rdata = CreateNewResources(udata);
            IHeroData hero = CreateNewHero(udata);
            // The dungeon is created before addHero, so its seed uses the hero count from before
            // this hero; with udata.seed 42 and heroCount 0 the dungeon seed is 42.
            IDungeonData dungeon = CreateNewDungeon(udata, 1);
            dungeon.hero = hero;
            udata.resources = rdata;
            udata.addDungeon(dungeon);
            udata.addHero(hero);
            // dungeon_head marks the newest dungeon; every method that adds a dungeon also moves
            // this pointer to it.
            udata.dungeon_head = dungeon;

            try
            {
                string path = Application.persistentDataPath + "/user.bin";
                Serialization.serializeToFile<UserData>(path, udata);
                Debug.Log("Successfully created kingdom!");
                if (success != null) success();
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        //for next game
        public void CreateGame(Action<IDungeonData> success = null, System.Action error = null)
        {
            // Starts a new run that keeps gold, gems and upgrades: it makes a new hero and a
            // level-0 dungeon and raises levelUnlocked. The new dungeon goes to success after the
            // save is written.
            LocalUserData udata = new LocalUserData(CurrentUser);
            IResourceData rdata = udata.resources;

            IHeroData hero = CreateNewHero(udata);
            // The seed is derived before addHero below, so it uses the hero count from before this
            // run.
            IDungeonData dungeon = CreateNewDungeon(udata, 0);
            dungeon.hero = hero;

            //reset gathered values, and update level unlocked
            rdata.levelUnlocked = Mathf.Max(rdata.levelUnlocked, rdata.gathered_level);
            // Zeroing comes after levelUnlocked has taken the larger of itself and gathered_level.
            // For example, levelUnlocked 3 with gathered_level 5 gives 5, and gathered_level 2
            // leaves 3. Zeroing first would throw away the run's progress.
            rdata.gathered_level = 0;
            rdata.gathered_enemies = rdata.gathered_gems = rdata.gathered_gold = 0;
            //dont reset gold/gems/upgrade, they need to be preserved for next game

            udata.addHero(hero);
            udata.addDungeon(dungeon);
            udata.dungeon_head = dungeon;

            try
            {
                string path = Application.persistentDataPath + "/user.bin";
                Serialization.serializeToFile<UserData>(path, udata);
                if (success != null) success(dungeon);
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        /// <summary>
        /// Wipes progress, currency and upgrades and starts over with a new hero and a level-0
        /// dungeon. With keepShopUpgrades only the Shop upgrade level survives.
        /// </summary>
        public void ResetGame(Action<IDungeonData> success = null, System.Action error = null, bool keepShopUpgrades = false)
        {
            LocalUserData udata = new LocalUserData(CurrentUser);
            IResourceData rdata = udata.resources;

            IHeroData hero = CreateNewHero(udata);
            IDungeonData dungeon = CreateNewDungeon(udata, 0);
            dungeon.hero = hero;

            //reset all game progress and upgrade data
            rdata.levelUnlocked = 0;
            rdata.gathered_level = 0;
            rdata.gathered_enemies = rdata.gathered_gems = rdata.gathered_gold = 0;
            // The elevator UI's selected waypoint is reset here too, so the UI does not point at a
            // level that is no longer unlocked.
            ElevatorPopupUI.ResetSelectedWaypoint();
            rdata.gold = 0;
            rdata.gems = 0;
            //clear learned enemy attacks

            int shopLevel = 1;
            if (keepShopUpgrades)
            {
                rdata.clearEnemyStats("dragonA__setA_001_rig_pre"); //this "special" enemy will learn defense
                // The Shop level must be read before clearUpgrades below erases it. Without the
                // flag, shopLevel stays at the default of 1.
                shopLevel = rdata.upgrade(UpgradeType.Shop);
            }
            else
            {
                // With no argument this clears learned stats for every enemy; the branch above
                // clears them only for the one named enemy.
                rdata.clearEnemyStats();
            }
            rdata.clearUpgrades();
            rdata.addUpgrade(UpgradeType.Shop, shopLevel);

            // The reset resources are attached to the new dungeon here; CreateGame and
            // CreateKingdom do not set dungeon.resources this way.
            dungeon.resources = rdata;

            udata.addHero(hero);
            udata.addDungeon(dungeon);
            udata.dungeon_head = dungeon;

            try
            {
                string path = Application.persistentDataPath + "/user.bin";
                Serialization.serializeToFile<UserData>(path, udata);
                if (success != null) success(dungeon);
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        /// <summary>
        /// Answers synchronously with GameState's cached UTC time and does nothing when success is
        /// null.
        /// </summary>
        public void GetCurrentUTCTime(Action<DateTime> success = null, System.Action error = null)
        {
            if (success != null)
            {
                success(GameState.GetCachedUTCTime());
            }
        }

        public void GetUserAsync(Action<IUserData> success = null, System.Action error = null)
        {
            if (CurrentUser != null)
            {
                if (success != null)
                {
                    // Each call hands out a new LocalUserData wrapper around the same CurrentUser.
                    success(new LocalUserData(CurrentUser));
                }
            }
            else
            {
                Debug.LogError("Could not find active user");
                if (error != null) error();
            }
        }

        /// <summary>
        /// Moves the hero, the resources and the undeleted inventory from ddata_from into a new
        /// dungeon at the given level. It then makes the new dungeon the head and saves.
        /// </summary>
        public void CreateNextDungeon(IHeroData hdata, IDungeonData ddata_from, int level, Action<IDungeonData> success = null, System.Action error = null, int seed_override = -1)
        {
            LocalUserData udata = new LocalUserData(CurrentUser);
            IDungeonData dungeon = CreateNewDungeon(udata, level); //this assigns an random seed
            // Only a positive override replaces the derived seed; the default of -1, or 0, keeps
            // udata.seed * (1 + heroCount).
            if (seed_override > 0)
            {
                dungeon.seed = seed_override;
            }
            dungeon.resources = ddata_from.resources; //we reuse resource data

            // The old dungeon gets a blank hero in place of hdata, so hdata is held only by the
            // new dungeon.
            ddata_from.hero = new LocalHeroData(null);//now hero is not in old dungeon, fixes a bug on loading
            dungeon.hero = hdata; //now the reuse hero data from old dungeon

            int idx;
            IItemData iitem;
            // The loop walks backwards so that removing an item never shifts the indices still to
            // be visited. Inserting each item at index 0 keeps the original order: [A,B,C] becomes
            // [C], then [B,C], then [A,B,C].
            for (idx = ddata_from.inventoryCount - 1; idx >= 0; --idx)
            {
                iitem = ddata_from.inventory(idx);
                // Items marked deleted stay in the old dungeon's inventory.
                if (!iitem.deleted)
                {
                    ddata_from.removeInventory(iitem);
                    dungeon.insertInventory(0, iitem);
                }
            }

            ddata_from.progress = Progress.Entering; //mark this behind
            //now prepare the new dungeon for next game, update level unlocked if required
            IResourceData rdata = ddata_from.resources;
            // Records the deepest level reached in this run. For example, gathered_level 4 and a
            // new level of 6 give 6. CreateGame later folds this value into levelUnlocked.
            rdata.gathered_level = Mathf.Max(rdata.gathered_level, dungeon.level);

            udata.addDungeon(dungeon);
            udata.dungeon_head = dungeon;

            try
            {
                string path = Application.persistentDataPath + "/user.bin";
                Serialization.serializeToFile<UserData>(path, udata);
                if (success != null) success(dungeon);
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        /// <summary>
        /// Saves by re-serializing the whole user wrapped from CurrentUser, rather than writing
        /// ddata by itself.
        /// </summary>
        public void UpdateDungeonAsync(IDungeonData ddata, System.Action success = null, System.Action error = null)
        {
            LocalUserData udata = new LocalUserData(CurrentUser);
            try
            {
                string path = Application.persistentDataPath + "/user.bin";
                Serialization.serializeToFile<UserData>(path, udata);
                if (success != null) success();
            }
            catch (Exception ex)
            {
                Debug.LogError("Exception occured:\n" + ex);
                if (error != null) error();
            }
        }

        public int GetHeroCount()
        {
            // -1 means no user is loaded; it cannot be confused with a real count of zero.
            if (CurrentUser == null)
                return -1;
            return CurrentUser.heroCount;
        }
    }
}
