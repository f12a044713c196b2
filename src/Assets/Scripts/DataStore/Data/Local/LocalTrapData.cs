/*
 * Adapts a TrapData to ITrapData as a struct holding only a reference, with each property reading
 * and writing a field of the wrapped object and x and y going through its coord. Copies of the
 * struct share and change one TrapData, and the implicit conversion returns that same object
 * rather than a copy.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalTrapData : ITrapData
    {
        public readonly TrapData _data;
        /// <summary>
        /// With no argument a new TrapData is made, whose coord already starts as a new CoordData,
        /// so x and y can be set at once.
        /// </summary>
        public LocalTrapData(TrapData data = null)
        {
            if (data == null)
                _data = new TrapData();
            else
                _data = data;
        }

        public static implicit operator TrapData(LocalTrapData d)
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

        public int parameters
        {
            get
            {
                return _data.parameters;
            }
            set
            {
                _data.parameters = value;
            }
        }
    }
}
