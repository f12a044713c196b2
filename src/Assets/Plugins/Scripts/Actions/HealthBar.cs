/*
 * Shows a character's health as a world-space bar that follows it. SetTarget must assign the
 * character before Start. Start turns the bar to match the main camera's rotation, subscribes to
 * heal and damage events and draws the first value. Each event rescales the pivot's X to the
 * health fraction, and LateUpdate keeps the bar at the target plus offset.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	Character character;
	Transform _target;

	public Vector3 offset;
	public GameObject healthbarPivot;

	void Awake ()
	{
		if (healthbarPivot == null)
			Debug.LogError("No healthbar pivot assigned!");
	}
	
	void Start ()
	{
		transform.rotation = Camera.main.transform.rotation;
		if (character == null)
			Debug.LogError("No character set for health bar");

		RegisterListeners();
		UpdateHealthbar();
	}

	#region Event Handling
	void OnDestroy ()
	{
		if (character != null)
		{
			UnregisterListeners();
			character = null;
		}
	}

	public void SetTarget (Character ch)
	{
		if (character != null)
		{
			Debug.LogError("Character has already been set for this health bar");
		}
		
		character = ch;

		var dragon = ch.GetComponent<DragonAAI>();
		if (dragon != null)
		{
			// For dragons, the bar follows a named rig child; if that child is absent, the
			// fallback below uses the character's own transform.
			_target = character.transform.Find("dragonA__setA_001_rig_pre");
		}

		if (_target == null)
			_target = ch.transform;
	}

	private void UpdateHealthbar ()
	{
		// Clamping keeps the pivot scale between 0 and 1, so a value of 1.3 still draws a full
		// bar.
		float pct = Mathf.Clamp01(character.healthPercent);
		healthbarPivot.transform.localScale = new Vector3(pct, 1f, 1f);
	}

	void OnCharacterHealthChangedListener (Damage damage)
	{
		UpdateHealthbar();
	}
	
	void LateUpdate ()
	{
		if (character != null)
		{
			transform.position = _target.position + offset;
		}
	}
	#endregion

	#region Register Listeners
	void RegisterListeners ()
	{
		character.OnCharacterHeal += OnCharacterHealthChangedListener;
	    character.OnCharacterTakeDamage += OnCharacterHealthChangedListener;
	}

	void UnregisterListeners ()
	{
		if (character != null)
		{
            character.OnCharacterHeal -= OnCharacterHealthChangedListener;
			character.OnCharacterTakeDamage -= OnCharacterHealthChangedListener;
		}
	}
	#endregion
}
