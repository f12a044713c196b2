/*
 * Bundles the inspector-set attribute list into one effect of attribute modifiers and applies it
 * to the sibling character once, at start.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomAttributes : MonoBehaviour
{
	private Character character;

	[System.Serializable]
	public class CustomAttribute
	{
		public Attributes.Type type;
		public int value;
	}

	public List<CustomAttribute> attributes = new List<CustomAttribute>();
	
	// Use this for initialization
	void Start ()
	{
		character = GetComponent<Character>();
		if (character == null)
			Debug.LogError("No character found!");

		// All entries share a single effect, so they are applied together; an empty list still
		// adds an empty effect.
		var customEffect = new Effect();
		foreach (var attribute in attributes)
		{
			var mod = new AttributeModifier();
			mod.type = attribute.type;
			mod.value = attribute.value;
			customEffect.Add(mod);
		}
		
		character.AddEffect(customEffect);
	}
}
