/*
 * Wraps a GoldData record as an IGoldData struct, with each property reading and writing the field
 * of the same name. Copies share the record, so a change to deleted or value through any copy is
 * seen wherever that record sits in LocalDungeonData's gold list.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalGoldData : IGoldData
    {
        public readonly GoldData _data;
        /// <summary>
        /// Null yields a record of type Gold, since that is GoldType's first member, with value 0
        /// at 0, 0. default(LocalGoldData) has no record and throws.
        /// </summary>
        public LocalGoldData(GoldData data = null)
        {
            if (data == null)
                _data = new GoldData();
            else
                _data = data;
        }

        public static implicit operator GoldData(LocalGoldData d)
        {
            return d._data;
        }

        public GoldType type
        {
            get
            {
                return _data.type;
            }
            set
            {
                _data.type = value;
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

        public int x
        {
            get
            {
                return _data.x;
            }
            set
            {
                _data.x = value;
            }
        }

        public int y
        {
            get
            {
                return _data.y;
            }
            set
            {
                _data.y = value;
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
