/*
 * Wraps a HeroData record as an IHeroData struct, passing each property straight to the field of
 * the same name. The struct holds only the record reference, so the fresh views that
 * LocalDungeonData.hero hands out all edit the same saved hero. The implicit conversion lets that
 * property's setter store the record back.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalHeroData : IHeroData
    {
        public readonly HeroData _data;
        /// <summary>
        /// Null creates a record with a new random id, orientation -1, six-slot zeroed attribute
        /// arrays and every other field zero or null. default(LocalHeroData) has no record and
        /// throws.
        /// </summary>
        public LocalHeroData(HeroData data = null)
        {
            if (data == null)
                _data = new HeroData();
            else
                _data = data;
        }

        public static implicit operator HeroData(LocalHeroData d)
        {
            return d._data;
        }

        /// <summary>
        /// Read-only here: the id comes from the record, either generated when it was constructed
        /// or loaded from a save.
        /// </summary>
        public string id
        {
            get
            {
                return _data.id;
            }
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

        public string mesh
        {
            get
            {
                return _data.mesh;
            }
            set
            {
                _data.mesh = value;
            }
        }

        public string skin
        {
            get
            {
                return _data.skin;
            }
            set
            {
                _data.skin = value;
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

        public int xp
        {
            get
            {
                return _data.xp;
            }
            set
            {
                _data.xp = value;
            }
        }

        public int hitpoints
        {
            get
            {
                return _data.hitpoints;
            }
            set
            {
                _data.hitpoints = value;
            }
        }

        public int mana
        {
            get
            {
                return _data.mana;
            }
            set
            {
                _data.mana = value;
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

        /// <summary>
        /// -1 is the record's initial value; HeroData always serializes this field, so an
        /// orientation of 0 survives a save and load.
        /// </summary>
        public int orientation
        {
            get
            {
                return _data.orientation;
            }
            set
            {
                _data.orientation = value;
            }
        }

        public bool champion
        {
            get
            {
                return _data.champion;
            }
            set
            {
                _data.champion = value;
            }
        }

        /// <summary>
        /// Returns the record's own array, so writing attributesBase[2] = 5 changes the saved hero
        /// without calling the setter.
        /// </summary>
        public int[] attributesBase
        {
            get
            {
                return _data.attributesBase;
            }
            // Stores the given array itself, and its length isn't checked, so a shorter array
            // replaces the six slots.
            set
            {
                _data.attributesBase = value;
            }
        }

        public int[] attributesGained
        {
            // Shares the array the same way as attributesBase: edits to the returned array change
            // the record.
            get
            {
                return _data.attributesGained;
            }
            set
            {
                _data.attributesGained = value;
            }
        }
    }
}
