/*
 * Collects attribute modifiers and adds or subtracts their values on an Attributes passed by ref,
 * so removing an effect reverses an earlier apply of the same list.
 */
using System.Collections.Generic;

public class Effect
{
	public IEnumerable<AttributeModifier> AttributeModifiers { get { return attrModifiers; } }

	/// <summary>
	/// Stays null until the first Add, so every reader checks for null first.
	/// </summary>
	private List<AttributeModifier> attrModifiers;

	public void Add(AttributeModifier modifier)
	{
		if (attrModifiers == null) attrModifiers = new List<AttributeModifier>();
		attrModifiers.Add(modifier);
	}

	/// <summary>
	/// Returns true only if some modifier has a nonzero value; zero-valued ones are skipped.
	/// </summary>
	public bool ApplyAttrModifiers(ref Attributes attributes)
	{
		if (attrModifiers == null) return false;
		bool applied = false;
		foreach(var attrMod in attrModifiers) {
			if (attrMod.value != 0) {
				attributes[attrMod.type] += attrMod.value;
				applied = true;
			}
		}
		return applied;
	}

	/// <summary>
	/// Subtracts each nonzero value, undoing ApplyAttrModifiers if no modifiers were added in
	/// between.
	/// </summary>
	public bool RemoveAttrModifiers(ref Attributes attributes)
	{
		if (attrModifiers == null) return false;
		bool applied = false;
		foreach(var attrMod in attrModifiers) {
			if (attrMod.value != 0) {
				attributes[attrMod.type] -= attrMod.value;
				applied = true;
			}
		}
		return applied;
	}

	public override string ToString()
	{
		// One "type: value" line per modifier; empty when none were added.
		string e = string.Empty;
		if (attrModifiers != null) {
			for (int i = 0; i < attrModifiers.Count; i++)
				e += attrModifiers[i].type + ": " + attrModifiers[i].value + "\n";			
		}
		return e;
	}
}

[System.Serializable]
public class AttributeModifier
{
	public Attributes.Type type;
	public int value;
}
