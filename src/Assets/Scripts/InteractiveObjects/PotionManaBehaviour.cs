/*
 * Turns an interactive object into a consumable that restores mana. When it is used on a target
 * that resolves to a Character, it replenishes manaAmount, plays the configured sound at that
 * character and flags the object deleted. Listeners are attached in Awake and detached in
 * OnDestroy.
 */
using UnityEngine;
using I2.Loc;
using DataStore;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(InteractiveObject))]
public class PotionManaBehaviour : MonoBehaviour 
{
	private InteractiveObject obj;
	public int manaAmount = 10;
	public AudioParameters audioParameter = AudioParameters.None;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("No interactive object component found!");
		}

		if (obj != null)
		{
			obj.OnUseWith += new InteractiveObject.OnDropHandler(OnUseWithListener);
			obj.OnStateRestored += OnStateRestoredListener;
		}
	}

	void OnDestroy()
	{
		if (obj != null) {
			obj.OnStateRestored -= OnStateRestoredListener;
			obj.OnUseWith -= new InteractiveObject.OnDropHandler (OnUseWithListener);
		}
	}

	void OnStateRestoredListener (DataStore2.IItemData idata)
	{
		Query item = Query.Create (idata);

		// Restoring saved state overwrites the inspector value with a configuration lookup keyed
		// by the saved item's "base" entry.
		manaAmount = Configurations.FindValue<int> (item.Get ("base"));
	}

	bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target)
	{
		Character chr = target.asCharacter();
		if (chr != null)
		{
			chr.ReplenishMana(manaAmount);
			MasterAudio.PlaySound3DAtVector3 (audioParameter, chr.transform.position);

			obj.deleted = true;
			return true;
		}
		// Non-character targets refuse the use and leave the potion unconsumed.
		return false;
	}
}
