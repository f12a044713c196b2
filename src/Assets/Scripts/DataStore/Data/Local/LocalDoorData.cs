/*
 * Wraps a DoorData record as an IDoorData struct. x and y go through the nested coordinate, and
 * open, locked, boss and trap map to the fields of the same names. trapSupport has no property
 * here, so code using this view can neither read nor change it.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalDoorData : IDoorData
    {
        public readonly DoorData _data;
        /// <summary>
        /// Null yields a new record with all flags false at 0, 0. default(LocalDoorData) holds no
        /// record, so its properties throw.
        /// </summary>
        public LocalDoorData(DoorData data = null)
        {
            if (data == null)
                _data = new DoorData();
            else
                _data = data;
        }

        /// <summary>
        /// Returns the wrapped reference itself, so a door added through LocalDungeonData.addDoor
        /// stays linked to this view.
        /// </summary>
        public static implicit operator DoorData(LocalDoorData d)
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

        public bool locked
        {
            get
            {
                return _data.locked;
            }
            set
            {
                _data.locked = value;
            }
        }

        public bool boss
        {
            get
            {
                return _data.boss;
            }
            set
            {
                _data.boss = value;
            }
        }

        public bool trap
        {
            get
            {
                return _data.trap;
            }
            set
            {
                _data.trap = value;
            }
        }
    }
}
