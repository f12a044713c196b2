/*
 * Wraps a DungeonData record as an IDungeonData struct. Seed, level and progress pass straight
 * through. The hero, the resources and each list element are handed out as new Local* structs over
 * the stored record, so edits through them change the save. Adders unbox the interface argument to
 * the matching Local* struct and store its record reference, so later edits through that struct
 * show up in the list. Only room checks its index; the other index methods throw on a bad one.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalDungeonData : IDungeonData
    {
        /// <summary>
        /// This is the only state: copies of this struct share one record, and
        /// default(LocalDungeonData) has none, so every member would throw.
        /// </summary>
        public readonly DungeonData _data;
        /// <summary>
        /// Null starts an empty dungeon whose hero, resources and lists are already allocated by
        /// DungeonData's initializers.
        /// </summary>
        public LocalDungeonData(DungeonData data = null)
        {
            if (data == null)
                _data = new DungeonData();
            else
                _data = data;
        }

        /// <summary>
        /// Yields the wrapped record itself rather than a copy.
        /// </summary>
        public static implicit operator DungeonData(LocalDungeonData d)
        {
            return d._data;
        }

        public int seed
        {
            get
            {
                return _data.seed;
            }
            set
            {
                _data.seed = value;
            }
        }

        public int level
        {
            get
            {
                return _data.level;
            }
            set
            {
                _data.level = value;
            }
        }

        public Progress progress
        {
            get
            {
                return _data.progress;
            }
            set
            {
                _data.progress = value;
            }
        }

        /// <summary>
        /// Each get builds a fresh LocalHeroData over the same HeroData, so hero.level = 3 changes
        /// the saved hero.
        /// </summary>
        public IHeroData hero
        {
            get
            {
                return new LocalHeroData(_data.hero);
            }
            // The value must be a LocalHeroData: another IHeroData type throws
            // InvalidCastException, and null throws NullReferenceException. The record itself, not
            // a copy, is stored.
            set
            {
                _data.hero = (LocalHeroData)value;
            }
        }

        public IResourceData resources
        {
            get
            {
                return new LocalResourceData(_data.resources);
            }
            set
            {
                _data.resources = (LocalResourceData)value;
            }
        }

        public void pack()
        {
        }

        public void unpack()
        {
        }

        public int inventoryCount
        {
            get
            {
                return _data.inventory.Count;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for i outside 0 to inventoryCount - 1; the returned
        /// view edits the stored item in place.
        /// </summary>
        public IItemData inventory(int i)
        {
            return new LocalItemData(_data.inventory[i]);
        }

        /// <summary>
        /// Unboxes to LocalItemData, so a different IItemData implementation throws. The appended
        /// entry is the caller's record, shared rather than copied.
        /// </summary>
        public void addInventory(IItemData data)
        {
            _data.inventory.Add((LocalItemData)data);
        }

        /// <summary>
        /// index may equal inventoryCount to append; beyond that, List.Insert throws, for example
        /// when inserting at 5 into 3 items.
        /// </summary>
        public void insertInventory(int index, IItemData data)
        {
            _data.inventory.Insert(index, (LocalItemData)data);
        }

        /// <summary>
        /// ItemData has no Equals override, so this removes only the first entry that is the very
        /// same record object. An equal-looking copy or an absent record leaves the list unchanged.
        /// </summary>
        public void removeInventory(IItemData data)
        {
            _data.inventory.Remove((LocalItemData)data);
        }

        public int itemCount
        {
            get
            {
                return _data.items.Count;
            }
        }

        public IItemData item(int i)
        {
            return new LocalItemData(_data.items[i]);
        }

        public void addItem(IItemData data)
        {
            _data.items.Add((LocalItemData)data);
        }

        public void removeItem(IItemData data)
        {
            _data.items.Remove((LocalItemData)data);
        }

        public int purchaseCount
        {
            get
            {
                return _data.purchases.Count;
            }
        }

        public string purchase(int i)
        {
            return _data.purchases[i];
        }

        /// <summary>
        /// Appends without checking, so a name bought twice appears twice and purchaseCount counts
        /// both.
        /// </summary>
        public void addPurchase(string name)
        {
            _data.purchases.Add(name);
        }

        public int doorCount
        {
            get
            {
                return _data.doors.Count;
            }
        }

        public IDoorData door(int i)
        {
            return new LocalDoorData(_data.doors[i]);
        }

        public void addDoor(IDoorData data)
        {
            _data.doors.Add((LocalDoorData)data);
        }

        public int chestCount
        {
            get
            {
                return _data.chests.Count;
            }
        }

        public IChestData chest(int i)
        {
            return new LocalChestData(_data.chests[i]);
        }

        public void addChest(IChestData data)
        {
            _data.chests.Add((LocalChestData)data);
        }

        public int goldCount
        {
            get
            {
                return _data.golds.Count;
            }
        }

        public IGoldData gold(int i)
        {
            return new LocalGoldData(_data.golds[i]);
        }

        public void addGold(IGoldData data)
        {
            _data.golds.Add((LocalGoldData)data);
        }

        public int enemyCount
        {
            get
            {
                return _data.enemies.Count;
            }
        }

        public IEnemyData enemy(int i)
        {
            return new LocalEnemyData(_data.enemies[i]);
        }

        public void addEnemy(IEnemyData data)
        {
            _data.enemies.Add((LocalEnemyData)data);
        }

        public int trapCount
        {
            get
            {
                return _data.traps.Count;
            }
        }

        public ITrapData trap(int i)
        {
            return new LocalTrapData(_data.traps[i]);
        }

        public void addTrap(ITrapData data)
        {
            _data.traps.Add((LocalTrapData)data);
        }

        public int breakableCount
        {
            get
            {
                return _data.breakables.Count;
            }
        }

        public IBreakableData breakable(int i)
        {
            return new LocalBreakableData(_data.breakables[i]);
        }

        public void addBreakable(IBreakableData data)
        {
            _data.breakables.Add((LocalBreakableData)data);
        }

        public int instanceCount
        {
            get
            {
                return _data.instances.Count;
            }
        }

        public IInstanceData instance(int i)
        {
            return new LocalInstanceData(_data.instances[i]);
        }

        public void addInstance(IInstanceData data)
        {
            _data.instances.Add((LocalInstanceData)data);
        }

        /// <summary>
        /// The id is the room's index in the rooms list. With three rooms, ids 0 to 2 resolve,
        /// while -1 or 3 return null instead of throwing.
        /// </summary>
        public IRoomData room(int id)
        {
            if (id < 0 || id >= _data.rooms.Count)
                return null;
            return new LocalRoomData(_data.rooms[id]);
        }

        /// <summary>
        /// The added room's id becomes the previous list length, for example 3 when three rooms
        /// already exist.
        /// </summary>
        public void addRoom(IRoomData data)
        {
            _data.rooms.Add((LocalRoomData)data);
        }
    }
}
