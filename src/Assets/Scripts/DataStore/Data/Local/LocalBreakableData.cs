/*
 * Wraps a BreakableData record as an IBreakableData struct, reading and writing each property
 * straight through to it. x and y map onto the nested coordinate. The struct holds only a
 * reference, so every copy edits the same record. The implicit conversion hands that record back
 * for storage.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalBreakableData : IBreakableData
    {
        public readonly BreakableData _data;
        /// <summary>
        /// A null argument gets a fresh record at 0, 0 with value 0 and broken false.
        /// default(LocalBreakableData) has no record, so its properties throw
        /// NullReferenceException.
        /// </summary>
        public LocalBreakableData(BreakableData data = null)
        {
            if (data == null)
                _data = new BreakableData();
            else
                _data = data;
        }

        public static implicit operator BreakableData(LocalBreakableData d)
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

        public bool broken
        {
            get
            {
                return _data.broken;
            }
            set
            {
                _data.broken = value;
            }
        }
    }
}
