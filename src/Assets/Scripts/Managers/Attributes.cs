/*
 * Keeps one integer per attribute kind in a fixed array indexed by the Type enum. The indexer and
 * the named properties read and write the same slots. Whole sets can be filled, rerolled, combined
 * slot by slot with + and -, copied to or from lists, and turned into modifiers or display text.
 * The Damage slot holds a packed dice value, which ToString decodes through Dice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Attributes {

    /// <summary>
    /// Each enum value is an array index, so Count must stay last to size the array; StatCount gets
    /// a slot of its own like any other member.
    /// </summary>
    public enum Type {
        Strength,
        Power,
        Health,
        Speed,
        HitPoints,
        Mana,
        StatCount,
        Armor,
        CriticalChance,
        BlockChance,
        BlockAmount,
        FireResistance,
        IceResistance,
        PoisonResistance,
        ShockResistance,
		Damage,

        Count
    }

    /// <summary>
    /// The length is Type.Count, so every member up to Damage has a slot, and all loops share this
    /// bound.
    /// </summary>
    int[] attributes = new int[(int)Type.Count];

    public Attributes() {}
    public Attributes(int value) {
        Set(value);
    }

    public int this[Type type] {
        get { return attributes[(int)type]; }
        set { attributes[(int)type] = value; }
    }

    public void Set(int value) {
        for (int i = 0; i < (int)Type.Count; i++)
            attributes[i] = value;
    }

    public void Clear() {
        Set(0);
    }

    /// <summary>
    /// The int overload of Random.Range leaves out its upper bound, so each slot, Damage included,
    /// gets a value from 3 to 8.
    /// </summary>
    public void Reroll() {
        for (int j = 0; j < attributes.Length; j++) {
            attributes[j] = Random.Range(3, 9);
        }
    }

    public int strength { get { return attributes[(int)Type.Strength]; } }
    public int power { get { return attributes[(int)Type.Power]; } }
    public int health { get { return attributes[(int)Type.Health]; } }
    public int hitpoints {
        get { return attributes[(int)Type.HitPoints]; }
        set { attributes[(int)Type.HitPoints] = value; }
    }
    public int mana {
        get { return attributes[(int)Type.Mana]; }
        set { attributes[(int)Type.Mana] = value; }
    }
    public int armor {
        get { return attributes[(int)Type.Armor]; }
        set { attributes[(int)Type.Armor] = value; }
    }
    public int speed {
        get { return attributes[(int)Type.Speed]; }
        set { attributes[(int)Type.Speed] = value; }
    }
    public int criticalChance {
        get { return attributes[(int)Type.CriticalChance]; }
        set { attributes[(int)Type.CriticalChance] = value; }
    }
    public int blockAmount {
        get { return attributes[(int)Type.BlockAmount]; }
        set { attributes[(int)Type.BlockAmount] = value; }
    }
    public int blockChance {
        get { return attributes[(int)Type.BlockChance]; }
        set { attributes[(int)Type.BlockChance] = value; }
    }
    public int fireResistance {
        get { return attributes[(int)Type.FireResistance]; }
        set { attributes[(int)Type.FireResistance] = value; }
    }
    public int iceResistance {
        get { return attributes[(int)Type.IceResistance]; }
        set { attributes[(int)Type.IceResistance] = value; }
    }
    public int poisonResistance {
        get { return attributes[(int)Type.PoisonResistance]; }
        set { attributes[(int)Type.PoisonResistance] = value; }
    }
    public int shockResistance {
        get { return attributes[(int)Type.ShockResistance]; }
        set { attributes[(int)Type.ShockResistance] = value; }
    }
	public int damage {
		get { return attributes[(int)Type.Damage]; }
		set { attributes[(int)Type.Damage] = value; }
	}
    /// <summary>
    /// Lazily yields one modifier per nonzero slot, in enum order; a cleared set yields nothing.
    /// Values are read during enumeration, so changes made before iterating show up.
    /// </summary>
    public IEnumerable<AttributeModifier> ToModifier() {
        for (int i = 0; i < (int)Type.Count; i++) {
            if (attributes[i] != 0) {

                var m = new AttributeModifier();
                m.type = (Attributes.Type)i;
                m.value = attributes[i];
                yield return m;
            }
        }
    }
    public override string ToString() {

        string t = "Attributes:\n";
        for (int i = 0; i < (int)Type.Count; i++) {

            var name = System.Enum.GetName(typeof(Type), i);
            var value = attributes[i].ToString();
            // Damage is stored packed, so it is unpacked and shown as a min-max range instead of
            // its raw integer.
            if (i == (int)Type.Damage) {
                int min, max;
				Dice.GetMinMax(Dice.Unpack(attributes[i]), out min, out max);
                value = string.Format("{0}-{1}", min, max);
            }
            t += string.Format("{0}:\t{1}\n", name, value);
        }
        return t;
    }

    /// <summary>
    /// Builds a new set of slot-by-slot sums and leaves both operands unchanged; for example,
    /// Strength 5 plus 3 gives 8. Damage is added as raw packed integers.
    /// </summary>
    public static Attributes operator +(Attributes a, Attributes b)
    {
        Attributes result = new Attributes();
        for (int i = 0; i < result.attributes.Length; i++)
            result.attributes[i] = a.attributes[i] + b.attributes[i];
        return result;
    }
    /// <summary>
    /// Subtracts b from a slot by slot, so results can go negative.
    /// </summary>
    public static Attributes operator -(Attributes a, Attributes b)
    {
        Attributes result = new Attributes();
        for (int i = 0; i < result.attributes.Length; i++)
            result.attributes[i] = a.attributes[i] - b.attributes[i];
        return result;
    }

    /// <summary>
    /// A null source leaves the set unchanged, and a shorter list overwrites only the leading
    /// slots. A list longer than Count throws an index error.
    /// </summary>
    public void CopyFrom(IList<int> source)
    {
        for (int i = 0; source != null && i < source.Count; i++)
            attributes[i] = source[i];
    }

    /// <summary>
    /// Writes dest.Count values, so a list longer than Count throws when it reads past the array.
    /// </summary>
    public void CopyTo(IList<int> dest)
    {
        for (int i = 0; i < dest.Count; i++)
            dest[i] = attributes[i];
    }
}
