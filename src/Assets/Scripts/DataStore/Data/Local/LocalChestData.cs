/*
 * Wraps a ChestData record as an IChestData struct, reading and writing x and y through its nested
 * coordinate and the four other fields directly. The struct holds only the record reference. All
 * copies, including those handed out by LocalDungeonData.chest, therefore edit the same saved
 * chest.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalChestData : IChestData
    {
        public readonly ChestData _data;
        /// <summary>
        /// Passing null creates a record with every flag false, value 0 and coordinate 0, 0. A
        /// default struct value has no record, so any property throws.
        /// </summary>
        public LocalChestData(ChestData data = null)
        {
            if (data == null)
                _data = new ChestData();
            else
                _data = data;
        }

        /// <summary>
        /// Gives back the wrapped record itself, not a copy, which is what
        /// LocalDungeonData.addChest stores.
        /// </summary>
        public static implicit operator ChestData(LocalChestData d)
        {
            return d._data;
        }

        public int x
        {
            get
            {
                return _data.coord.x;
            }
            set
            {
                _data.coord.x = value;
            }
        }

        public int y
        {
            get
            {
                return _data.coord.y;
            }
            set
            {
                _data.coord.y = value;
            }
        }

        public int value
        {
            get
            {
                return _data.value;
            }
            set
            {
                _data.value = value;
            }
        }

        public bool open
        {
            get
            {
                return _data.open;
            }
            set
            {
                _data.open = value;
            }
        }

        public bool large
        {
            get
            {
                return _data.large;
            }
            set
            {
                _data.large = value;
            }
        }

        public bool deleted
        {
            get
            {
                return _data.deleted;
            }
            set
            {
                _data.deleted = value;
            }
        }
    }
}
