/*
 * Holds the enums shared by combat, items and saved dungeon records. protobuf-net stores the enums
 * used in records, such as GoldType, EquipmentType and DamageType, by number. Reordering or
 * inserting members therefore changes what old saves load as.
 */
using System;

// Physical = 0 is a weapon without element; Fire..Shock are 1-4 (ConsubarSlotUI shows the elemental sprite by that index).
public enum DamageType
{
    Physical,
    Fire,
    Ice,
    Poison,
    Shock,
    Normal,
    Pure,
    Neutral,
    Poisoned
}

public enum HitType
{
    Normal,
    Explosion,
    Rune
}

public enum CombatMessageType
{
    Message,
    Damage,
    DamageTaken,
    Critical,
    CriticalHit,
    Miss,
    Blocked,
    Heal,
    Health,
    ManaUse,
    ManaReplenish,
    Gold,
    Xp,
    Power,
    Strength,
    HeroTail
}

/// <summary>
/// Each member owns one bit so values combine; for example, Potion | Rock is 5. None is 0, with no
/// bit set.
/// </summary>
[Flags]
public enum ConsumableType
{
    None = 0,
    Potion = 1 << 0,
    Pebble = 1 << 1,
    Rock = 1 << 2,
    Trap = 1 << 3,
    Enemy = 1 << 4,
    JustEnemies = 1 << 5
}

public enum EquipmentType
{
    Unknown,
    Weapon,
    Shield,
    Helmet,
    Armor,
    Ring,
    Backpack
}

public enum GoldType
{
    Gold,
    Gems,
    Xp
}

public enum RegenType
{
    Health,
    Mana
}

public enum Thought
{
    Alert,
    Blinded,
    Haste,
    HealthRegen,
    ManaRegen,
    Poisoned,
    Sleeping,
    Slow,
    Stunned
}

public enum IndicatorType
{
    Object,
    Floor,
    Shop,
    Move,
    Exit
}
