/*
 * Builds item, gold and trap records for scene objects and restores scene objects from those
 * records. The Create methods take an empty record from the storage singleton DB.Instance and copy
 * fields from the prefab's components. The FromData methods work the other way: they set names and
 * hand the record to Caretaker.Initialize for each matching component. Dummy items are standalone
 * IItemData snapshots that become read-only once Lock is called. They are filled either from
 * explicit values or by letting an InteractiveObject and its EquipBehaviour write into a Memento.
 */
using UnityEngine;
using DataStore2;

namespace DataStore{
    public static class Factory
    {
        /// <summary>
        /// Fields are filled only for the components present on the prefab. A prefab with neither
        /// component yields a record with only the storage's defaults.
        /// </summary>
        public static IItemData CreateItem(GameObject prefab)
        {
            IDataStorage timeHeapDS = DB.Instance;
            IItemData idata = timeHeapDS.CreateItem();
            InteractiveObject iobj = prefab.GetComponent<InteractiveObject>();
            if (iobj != null)
            {
                // Strips Unity's "(Clone)" suffix so an instantiated object and its prefab store
                // the same name.
                idata.name = iobj.name.Replace("(Clone)", string.Empty);
                idata.type = iobj.type;
            }

            EquipBehaviour equipment = prefab.GetComponent<EquipBehaviour>();
            if (equipment != null)
            {
                // Equipment starts at level 1 with durability -1; CreateDummyItem below uses the
                // same defaults for equipment.
                idata.level = 1;
                idata.durability = -1;
                idata.equipmentType = equipment.equipmentType;
            }
            return idata;
        }

        /// <summary>
        /// In-memory IItemData that belongs to no storage. Every setter checks locked and throws
        /// InvalidOperationException once Lock has been called, so the fields are frozen after
        /// creation.
        /// </summary>
        private class DummyItem : IItemData
        {
            /// <summary>
            /// Public, so it can be read directly; it only turns on through Lock and nothing here
            /// turns it off.
            /// </summary>
            public bool locked;

            #region IItemData implementation

            private bool _deleted;
            private int _durability;
            private EquipmentType _equipmentType;
            private WeaponType _weaponType;
            private string _equippedBy;
            private int _level;
            private string _name;
            private DamageType _damageType;
            private ItemType _type;
            private float _x;
            private float _y;

            public void Lock()
            {
                locked = true;
            }

            public bool deleted
            {
                get
                {
                    return _deleted;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _deleted = value;
                }
            }

            public int durability
            {
                get
                {
                    return _durability;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _durability = value;
                }
            }

            public EquipmentType equipmentType
            {
                get
                {
                    return _equipmentType;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _equipmentType = value;
                }
            }

            public WeaponType weaponType
            {
                get
                {
                    return _weaponType;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _weaponType = value;
                }
            }

            public string equippedBy
            {
                get
                {
                    return _equippedBy;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _equippedBy = value;
                }
            }

            public int level
            {
                get
                {
                    return _level;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _level = value;
                }
            }

            public string name
            {
                get
                {
                    return _name;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _name = value;
                }
            }

            public DamageType elementalType
            {
                get
                {
                    return _damageType;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _damageType = value;
                }
            }

            public ItemType type
            {
                get
                {
                    return _type;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _type = value;
                }
            }

            public float x
            {
                get
                {
                    return _x;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _x = value;
                }
            }

            public float y
            {
                get
                {
                    return _y;
                }
                set
                {
                    if (locked)
                        throw new System.InvalidOperationException("Can't write to dummy object");
                    _y = value;
                }
            }

            #endregion
        }


        /// <summary>
        /// All fields must be written before Lock, because any later write through the returned
        /// interface throws. Non-equipment items keep the default level, durability and
        /// equipmentType.
        /// </summary>
        public static IItemData CreateDummyItem(string name, ItemType type, EquipmentType equipmentType = EquipmentType.Unknown)
        {
            var dummy = new DummyItem();
            dummy.name = name;
            dummy.type = type;
            if (type == ItemType.Equipment)
            {
                dummy.level = 1;
                dummy.durability = -1;
                dummy.equipmentType = equipmentType;
            }
            dummy.Lock();
            return dummy;
        }

        /// <summary>
        /// The dummy becomes the Memento's state, and item.CreateMemento and
        /// equipment.CreateMemento then write the object's current values into it.
        /// </summary>
        public static IItemData CreateDummyItem(InteractiveObject item)
        {
            //saving current state to dummy
            var dummy = new DummyItem();
            Memento<IItemData> mem = new Memento<IItemData>();
            mem.SetState(dummy);

            //save behaviours to dummy
            item.CreateMemento(mem);
            if (item.type == ItemType.Equipment)
            {
                // An Equipment item is expected to carry an EquipBehaviour; if it is missing, this
                // returns null and the next line throws.
                var equipment = item.GetComponent<EquipBehaviour>();
                equipment.CreateMemento(mem);
                //can't assign equipType in a behaviour, but dummy[item] is not behaviour
                dummy.equipmentType = equipment.equipmentType;
            }


            // Lock runs only after both behaviours and the equipmentType assignment have written
            // their values, so the snapshot cannot be changed afterwards.
            dummy.Lock();

            return mem.GetState();
        }

        /// <summary>
        /// Reverses CreateItem: it names the GameObject after the record and lets each matching
        /// component load its state through Caretaker.Initialize.
        /// </summary>
        public static void CreateItemFromData(GameObject item, IItemData idata)
        {
            item.name = idata.name;
            InteractiveObject iobj = item.GetComponent<InteractiveObject>();
            if (iobj != null)
            {
                // The EquipBehaviour is initialized only for Equipment records and only if the
                // component exists; the InteractiveObject step does not depend on the type.
                Caretaker<IItemData>.Initialize(iobj, idata);
            }
            if (idata.type == ItemType.Equipment)
            {
                EquipBehaviour ebh = item.GetComponent<EquipBehaviour>();
                if (ebh != null)
                {
                    Caretaker<IItemData>.Initialize(ebh, idata);
                }
            }
        }

        /// <summary>
        /// Copies type and value from the prefab's GoldBehaviour when it has one; otherwise the
        /// storage's defaults are returned.
        /// </summary>
        public static IGoldData CreateGold(GameObject prefab){
            IDataStorage timeHeapDS = DB.Instance;
            IGoldData gdata = timeHeapDS.CreateGold();
            GoldBehaviour gb = prefab.GetComponent<GoldBehaviour>();
            if(gb!=null)
            {
                gdata.type = gb.type;
                gdata.value = gb.value;
            }
            return gdata;
        }

        /// <summary>
        /// Without a GoldBehaviour on go the record is not applied and nothing changes.
        /// </summary>
        public static void CreateGoldFromData(GameObject go, IGoldData gdata)
        {
            GoldBehaviour gb = go.GetComponent<GoldBehaviour>();
            if (gb != null)
            {
                Caretaker<IGoldData>.Initialize(gb, gdata);
            }

        }

        /// <summary>
        /// No trap fields are copied from the prefab here; CreateTrapFromData sets the name later.
        /// </summary>
        public static ITrapData CreateTrap(GameObject prefab){
            IDataStorage timeHeapDS = DB.Instance;
            return timeHeapDS.CreateTrap();
        }

        /// <summary>
        /// Looks up any component that implements Originator&lt;ITrapData&gt;. If none is found,
        /// neither the record nor the object is touched.
        /// </summary>
        public static void CreateTrapFromData(GameObject item, ITrapData tdata)
        {
            var mono = item.GetComponent<Originator<ITrapData>>();
            if (mono != null)
            {
                // The record takes the object's name with "(Clone)" removed before
                // Caretaker.Initialize passes it to the component.
                tdata.name = item.name.Replace("(Clone)", string.Empty);
                Caretaker<ITrapData>.Initialize(mono, tdata);
            }
        }
    }

}
