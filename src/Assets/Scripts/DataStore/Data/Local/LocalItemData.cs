/*
 * Adapts a plain ItemData object to the IItemData interface: the struct holds one reference, and
 * every property reads or writes the matching field of that object. Because the field is a
 * reference, copies of the struct share one ItemData. A setter called on any copy changes what
 * every copy and the implicit conversion see.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalItemData : IItemData
    {
        /// <summary>
        /// Readonly fixes which object is wrapped, but that object's fields stay writable through
        /// the property setters.
        /// </summary>
        public readonly ItemData _data;
        /// <summary>
        /// Chains with null, so new LocalItemData() wraps a fresh ItemData instead of none.
        /// </summary>
        public LocalItemData() : this(null) { }

        /// <summary>
        /// Wraps the given object as is, without copying it; passing null or nothing creates a new
        /// ItemData.
        /// </summary>
        public LocalItemData(ItemData data = null)
        {
            if (data == null)
                _data = new ItemData();
            else
                _data = data;
        }

        /// <summary>
        /// Hands back the wrapped object itself, so edits made through either view show in the
        /// other.
        /// </summary>
        public static implicit operator ItemData(LocalItemData d)
        {
            return d._data;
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

        public int durability
        {
            get
            {
                return _data.durability;
            }
            set
            {
                _data.durability = value;
            }
        }

        public EquipmentType equipmentType
        {
            get
            {
                return _data.equipmentType;
            }
            set
            {
                _data.equipmentType = value;
            }
        }

        public WeaponType weaponType
        {
            get
            {
                return _data.weaponType;
            }
            set
            {
                _data.weaponType = value;
            }
        }

        public string equippedBy
        {
            get
            {
                return _data.equippedBy;
            }
            set
            {
                _data.equippedBy = value;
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

        public DamageType elementalType
        {
            get
            {
                return _data.elementalType;
            }
            set
            {
                _data.elementalType = value;
            }
        }

        public ItemType type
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

        /// <summary>
        /// Position is float here, unlike the int x and y of the chest, door and gold interfaces.
        /// </summary>
        public float x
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

        public float y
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
    }
}
