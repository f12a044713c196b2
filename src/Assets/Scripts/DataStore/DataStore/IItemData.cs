/*
 * Contract of an item: kind, equipment and weapon type, elemental type, level, durability, owner,
 * deleted flag and a float position.
 */
namespace DataStore2
{
    public interface IItemData
    {
        bool deleted { get; set; }
        int durability { get; set; }
        EquipmentType equipmentType { get; set; }
        WeaponType weaponType { get; set; }
        string equippedBy { get; set; }
        int level { get; set; }
        string name { get; set; }
        DamageType elementalType { get; set; }
        ItemType type { get; set; }
        float x { get; set; }
        float y { get; set; }
    }
}
