/*
 * Describes an item for protobuf: name, item, equipment and weapon kinds, element, level,
 * durability, the equippedBy string and a deleted flag.
 */
using DataStore2;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class ItemData
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public ItemType type;
        [ProtoMember(3)] public EquipmentType equipmentType;
        [ProtoMember(4)] public WeaponType weaponType;
        [ProtoMember(5)] public DamageType elementalType;
        [ProtoMember(6)] public int level;
        [ProtoMember(7)] public int durability;
        [ProtoMember(8)] public string equippedBy;
        [ProtoMember(9)] public bool deleted;
        /// <summary>
        /// Position is stored as floats, unlike the integer coordinates of the other records.
        /// </summary>
        [ProtoMember(10)] public float x;
        [ProtoMember(11)] public float y;
    }
}
