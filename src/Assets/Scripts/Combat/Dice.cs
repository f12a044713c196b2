using System;
using System.Globalization;

// Damage dice of the configuration tables: "XdY", "XdY+Z", "XdY-Z", "dY" or a plain "Z";
// an empty text or "-" is no damage. Packed into an int (Attributes.damage) as
// count in bits 0-7, sides in bits 8-15 and the signed bonus in bits 16-31.
public struct Dice
{
    private int count;
    private int sides;
    private int bonus;

    // flatBonus is added to the text's own bonus: EquipBehaviour passes the elemental weapon bonus
    // (fire 2, poison 4, ice 6, shock 8), the same "+2".."+8" that ItemInfoPopupUI shows beside the base damage.
    public static Dice Parse(string text, int flatBonus = 0)
    {
        var dice = new Dice();
        dice.bonus = flatBonus;

        var s = text == null ? string.Empty : text.Replace(" ", string.Empty).ToLowerInvariant();
        if (s.Length == 0 || s == "-")
        {
            return dice;
        }

        int d = s.IndexOf('d');
        if (d < 0)
        {
            dice.bonus += int.Parse(s, CultureInfo.InvariantCulture);
            return dice;
        }

        // "d6" counts as one die.
        dice.count = d == 0 ? 1 : int.Parse(s.Substring(0, d), CultureInfo.InvariantCulture);

        var rest = s.Substring(d + 1);
        // The sign is searched only after the 'd', and int.Parse keeps it, so "2d6-1" gives sides
        // 6 and bonus -1.
        int sign = rest.IndexOfAny(new[] { '+', '-' });
        if (sign < 0)
        {
            dice.sides = int.Parse(rest, CultureInfo.InvariantCulture);
        }
        else
        {
            dice.sides = int.Parse(rest.Substring(0, sign), CultureInfo.InvariantCulture);
            dice.bonus += int.Parse(rest.Substring(sign), CultureInfo.InvariantCulture);
        }

        return dice;
    }

    public static int Pack(string text)
    {
        return Parse(text).Pack();
    }

    public int Pack()
    {
        // Count and sides keep only 8 bits each; the bonus keeps its sign in the top 16 bits
        // (-32768..32767). "2d6+3" packs to 3<<16 | 6<<8 | 2 = 198146.
        return (bonus << 16) | ((sides & 0xFF) << 8) | (count & 0xFF);
    }

    public static Dice Unpack(int packed)
    {
        var dice = new Dice();
        dice.count = packed & 0xFF;
        dice.sides = (packed >> 8) & 0xFF;
        // The arithmetic shift restores a negative bonus.
        dice.bonus = packed >> 16;
        return dice;
    }

    public static void GetMinMax(Dice dice, out int min, out int max)
    {
        // Math.Min(1, sides) makes each die count 1 toward the minimum, or 0 when sides is 0.
        // "2d6+3" gives 5..15.
        min = dice.count * Math.Min(1, dice.sides) + dice.bonus;
        max = dice.count * dice.sides + dice.bonus;
    }

    public int Roll()
    {
        return Roll(0);
    }

    // bonus: added to this roll only
    public int Roll(int bonus)
    {
        int total = this.bonus + bonus;
        // Dice with 0 sides add nothing; the int Range excludes its upper end, so each die rolls
        // 1..sides.
        for (int i = 0; i < count && sides > 0; i++)
        {
            total += UnityEngine.Random.Range(1, sides + 1);
        }
        return total;
    }
}
