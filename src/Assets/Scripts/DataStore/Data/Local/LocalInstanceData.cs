/*
 * Wraps an InstanceData record as an IInstanceData struct, forwarding name, value, x, y and
 * deleted to the fields of the same names. All copies share the one record. Setting deleted
 * through the view that LocalDungeonData.instance returns therefore marks the stored entry.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalInstanceData : IInstanceData
    {
        public readonly InstanceData _data;
        /// <summary>
        /// Null makes a record with a null name and zero value and coordinates.
        /// default(LocalInstanceData) carries no record, so its properties throw.
        /// </summary>
        public LocalInstanceData(InstanceData data = null)
        {
            if (data == null)
                _data = new InstanceData();
            else
                _data = data;
        }

        /// <summary>
        /// Returns the wrapped record itself.
        /// </summary>
        public static implicit operator InstanceData(LocalInstanceData d)
        {
            return d._data;
        }

        public string name
        {
            get
            {
                return _data.name;
            }
            set
            {
                _data.name = value;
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
