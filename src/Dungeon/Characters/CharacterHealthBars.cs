/*
 * Keeps one health bar object for each enemy character that asks for one. A bar is created when
 * the active dungeon reports a character added and destroyed when it reports that character
 * removed. The dictionary maps each character to its bar instance, so a bar can be shown or hidden
 * later, and removal clears both the object and the entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterHealthBars : MonoBehaviour
{
	public GameObject enemyHealthBarPrefab;

	private Dictionary<Character, GameObject> bars;

	private void Awake()
	{
		bars = new Dictionary<Character, GameObject>();

		if (enemyHealthBarPrefab == null)
		{
			Debug.LogError("No enemyHealthBarPrefab assigned!");
		}
	}

	private void OnEnable()
	{
		Dungeon.active.OnCharacterAdded+=OnCharacterAddedListener;
		Dungeon.active.OnCharacterRemoved+=OnCharacterRemovedListener;
	}

	private void OnDisable()
	{
		// The guard lets the component be disabled when no dungeon is active.
		if (Dungeon.active != null)
		{
			Dungeon.active.OnCharacterAdded-=OnCharacterAddedListener;
			Dungeon.active.OnCharacterRemoved-=OnCharacterRemovedListener;
		}
	}

	private void OnCharacterAddedListener(Character character)
	{
		if (bars.ContainsKey(character))
		{
			Debug.LogWarning("There is already a healthbar for character: "+character.name);
			return;
		}
		// Only enemies with HealthBar set get a bar. Other characters get no dictionary entry, so
		// toggling or removing them does nothing.
		if (character.side != Character.Side.Enemies || !character.HealthBar)
			return;

		// Create new healthbar
		GameObject barInstance = Instantiate(enemyHealthBarPrefab, Vector3.zero, Quaternion.identity);

		HealthBar bar = barInstance.GetComponent<HealthBar>();
		bar.SetTarget(character);

		bars.Add(character, barInstance);
	}

	private void OnCharacterRemovedListener(Character character)
	{
		DestroyBar(character);
	}

	public void ToggleHealthbar(Character ch, bool enable)
	{
		GameObject bar;
		if (bars.TryGetValue(ch, out bar))
		{
			bar.SetActive(enable);
		}
	}

	private void DestroyBar(Character character)
	{
		GameObject bar = null;
		if (bars.TryGetValue(character, out bar))
		{
			// Unity's null check also catches a bar object that was already destroyed. The entry
			// is removed in either case.
			if (bar != null)
				Destroy(bar.gameObject);
			bars.Remove(character);
		}
	}

}
