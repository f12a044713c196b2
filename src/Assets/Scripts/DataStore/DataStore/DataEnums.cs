/*
 * Enumerations used by the data contracts: item, upgrade, content and weapon kinds, attributes,
 * dungeon progress stages and equipment tiers.
 */
namespace DataStore2
{
    public enum ItemType
    {
        Unknown,
        Equipment,
        Consumable,
        Rune,
        Material,
        Gold
    }

    /// <summary>
    /// Keys ResourceData.upgrades; protobuf stores the numeric value of each member, so reordering
    /// or inserting members changes what stored keys mean.
    /// </summary>
    public enum UpgradeType
    {
        Shop,
        Strength,
        Power,
        Health,
        Speed,
        Backpack
    }

    public enum Progress
    {
        Uninitialized,
        Initialized,
        Entering,
        Progress
    }

    public enum Attribute
    {
        Strength,
        Power,
        Health,
        Speed,
        Hitpoints,
        Mana
    }

    public enum WeaponType
    {
        None,
        Sword,
        Wand
    }

    public enum ContentType
    {
        Invalid,
        Chest,
        BigChest,
        Breakable,
        Gold
    }

    public enum EquipmentTier
    {
        UNKNOWN,
        wood
    }
}
