/*
 * Static balance table: sheet column keys as constants, plus stateless formulas and fixed odds for
 * resistances, gold split among interactables, encounter value, experience curves and special
 * drops. heroExpCumulative builds on heroExp, which reads its curve from exp, and
 * GetSpecialDroppable reads the mystic pot and wrench chances.
 */
using UnityEngine;

public static class SheetUtils
{
    /// <summary>
    /// DAMAGE, ARMOR and HEAL share one key, as do CRIT and BLOCK, so which stat is read depends on
    /// the sheet being queried.
    /// </summary>
    public const string DAMAGE = "base";
    public const string ARMOR = "base";
    public const string HEAL = "base";
    public const string VALUE = "value";
    public const string DURABILITY = "dura";
    public const string TYPE = "type";
    public const string MATERIAL = "material";
    public const string CRIT = "chance";
    public const string BLOCK = "chance";
    public const string ATK_DUR = "atk_dur";
    public const string HIT_TIME = "hit_time";
    public const string UPGRADE_VALUE = "upg_value";
    public const string XP_MIN = "xp_min";
    public const string XP_MAX = "xp_max";
    public const string LEVEL_CAP = "max_level";
    public const string MANA = "mana";
    public const string COOLDOWN = "cooldown";
    public const string NAME = "name";
    public const string DESCRIPTION = "desc";
    public const string STACK = "stack";
    public const string PRICE = "price";
    public const string SHORT_DESCRIPTION = "srt_desc";

    /// <summary>
    /// Only the matching element's resistance is set; any other DamageType returns Attributes with
    /// every resistance left at its default.
    /// </summary>
    public static Attributes resistances(DamageType elementalType, int resistance = 50)
    {
        var attr = new Attributes();

        switch(elementalType)
        {
            case DamageType.Fire: attr.fireResistance = resistance; break;
            case DamageType.Ice: attr.iceResistance = resistance; break;
            case DamageType.Poison: attr.poisonResistance = resistance; break;
            case DamageType.Shock: attr.shockResistance = resistance; break;
        }

        return attr;
    }

    public static void interactiveValues(int goldBase, int breakableCount, int chestCount, int bigChestCount,
        int floorGoldCount, out int breakableValue, out int chestValue,
        out int bigChestValue, out int floorGoldValue)
    {
        float breakableWeight = .35f;
        float chestWeight = .5f;
        float bigChestWeight = 0;
        float floorGoldWeight = .15f;

        // A kind adds its weight only when its count is positive, so gold is split among the kinds
        // present; with none present the divisor falls back to 1 and every value is zeroed by its
        // Sign.
        float totalWeight = System.Math.Sign(breakableCount)*breakableWeight + System.Math.Sign(chestCount)*chestWeight + System.Math.Sign(bigChestCount)*bigChestWeight + System.Math.Sign(floorGoldCount)*floorGoldWeight;
        if (totalWeight <= 0)
            totalWeight = 1;


        // Example: goldBase 100 with only breakables and chests present gives a total of .85, so
        // breakable 41 and chest 59; big chests weigh 0 and always get 0.
        breakableValue = Mathf.RoundToInt(goldBase*(breakableWeight/totalWeight))*System.Math.Sign(breakableCount);
        chestValue = Mathf.RoundToInt(goldBase*(chestWeight/totalWeight))*System.Math.Sign(chestCount);
        bigChestValue = Mathf.RoundToInt(goldBase*(bigChestWeight/totalWeight))*System.Math.Sign(bigChestCount);
        floorGoldValue = Mathf.RoundToInt(goldBase*(floorGoldWeight/totalWeight))*System.Math.Sign(floorGoldCount);
    }

    public static void encounterRatio(out float min, out float max)
    {
        min = 1;
        max = 10;
    }

    public static int heroEncounterValue(Character ch)
    {
        var attr = ch.GetAttributes();
        int minDmg, maxDmg;
        ch.GetDamage(out minDmg, out maxDmg);
        float speed = ch.GetSpeed();

        int health = attr.hitpoints;
        float damage = 0.5f * (minDmg + maxDmg);
        float atkTime = ch.attackDelay;

        // Hit points plus average damage plus speed minus attack delay, rounded; for example 100
        // hp, damage 4–6, speed 3 and delay 1 give 107.
        return Mathf.RoundToInt(1.0f*(health + 1.0f*damage + 1.0f*speed - 1.0f* atkTime));
    }

    public static int levelUpCount()
    {
        return 1;
    }

    public static int heroExp(int level)
    {
        if(level <= 1)
            return 0;

        int levelMax, expMax, expMin;
        exp(out levelMax, out expMax, out expMin);

        // The curve is quadratic in (level−1)/levelMax: level 2 needs round(315·0.01)+10 = 13 and
        // level 11 needs 325, and higher levels keep rising.
        float frac = (float)(level-1)/(float)levelMax;

        return Mathf.RoundToInt(expMax*frac*frac) + expMin;
    }

    public static void exp(out int levelMax, out int expMax, out int expMin)
    {
        levelMax = 10;
        expMax = 315;
        expMin = 10;
    }

    public static int heroExpCumulative(int level)
    {
        int cumul = 0;
        
        // Sums per-level costs from level 2 upward, so level 3 totals 13+23 = 36 and level 1 or
        // below totals 0.
        for(int i = 2; i <= level; ++i)
            cumul += heroExp(i);

        return cumul;
    }

    public static float gemsChance()
    {
        return .1f;
    }

    public static float wrenchChance()
    {
        return .05f;
    }

    public static float mysticPotChance()
    {
        return .05f;
    }

    public static float breakableDropChance()
    {
        return .2f;
    }

    public static float chestDropChance()
    {
        return 1f;
    }

    public static float dungeonTailLockerChance()
    {
        return 0f;
    }

    public static float pickaxeItemDropChance()
    {
        return .2f;
    }

    public static string GetSpecialDroppable()
    {
        // A Unity random coin flip picks which item to try, and a PseudoRandom roll must then fall
        // below that item's chance; otherwise null is returned.
        if (Random.Range(0.0f, 1.0f) < 0.5f)
        {
            if (SheetUtils.mysticPotChance() > PseudoRandom._instance.NextFloat())
            {
                return "consu_bottleF__setA_001_geo_pre";
            }
        }
        else if (SheetUtils.wrenchChance() > PseudoRandom._instance.NextFloat())
        {
            return "wrenchA__setA_001_geo_pre";
        }

        return null;
    }
}
