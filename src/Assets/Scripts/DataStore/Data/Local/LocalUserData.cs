/*
 * Exposes a UserData object through the IUserData interface, wrapping nested resource and dungeon
 * data in their own Local wrappers each time they are read.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalUserData : IUserData
    {
        /// <summary>
        /// The struct only holds a reference, so every copy of it reads and writes the same
        /// UserData.
        /// </summary>
        public readonly UserData _data;
        public LocalUserData(UserData data = null)
        {
            if (data == null)
                _data = new UserData();
            else
                _data = data;
        }

        public static implicit operator UserData(LocalUserData d)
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

        public IResourceData resources
        {
            get
            {
                // A new wrapper around the stored resources is built on every read.
                return new LocalResourceData(_data.resources);
            }
            set
            {
                // The value must be a LocalResourceData; it is unwrapped through that type before
                // being stored.
                _data.resources = (LocalResourceData)value;
            }
        }

        public int heroCount
        {
            get
            {
                return _data.heroCount;
            }
        }

        public void addHero(IHeroData data)
        {
            _data.heroCount += 1;
        }

        public int dungeonCount
        {
            get
            {
                return _data.dungeonCount;
            }
        }

        public void addDungeon(IDungeonData data)
        {
            _data.dungeonCount += 1;
        }

        public IDungeonData dungeon_head
        {
            get
            {
                return new LocalDungeonData(_data.dungeon_head);
            }
            set
            {
                // Like resources, this setter requires a LocalDungeonData.
                _data.dungeon_head = (LocalDungeonData)value;
            }
        }
    }
}
