/*
 * Places a dynamite item through a use-with drop onto a walkable cell and sets off a delayed
 * blast. The blast hides the item's renderers, plays a fuse effect and sound, and waits predelay.
 * It then spawns the explosion effects and rolls fire damage for every character within range. It
 * also breaks breakable occupants of the owner room's floors within range, then leaves the world
 * and deactivates. Damage dice come from configuration when item state is restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions;
using DataStore2;
using DarkTonic.MasterAudio;

/*
 * Container class for dynamite sequence behaviour. Timing and over AOE effects
 * should take place here.
 */

public class DynamiteBehaviour : MonoBehaviour {

	// gameobject references
	[SerializeField] int range;
	[SerializeField] float predelay = 1;
	[SerializeField] GameObject spawnEffect;
	[SerializeField] List<GameObject> effects = new List<GameObject>();

	[SerializeField] Vector3 worldOrientation = Vector3.zero;
	[SerializeField] Vector3 worldOffset = Vector3.zero;
	[SerializeField] float worldScale = 0.5f;

	private InteractiveObject obj;
	/// <summary>
	/// Set only in OnStateRestoredListener; Explode rolls it, so state must be restored before
	/// detonation.
	/// </summary>
	private Dice dice;

	// Use this for initialization
	void Awake () {
		obj = GetComponent<InteractiveObject>();
		if(obj == null) {
			Debug.LogError("InteractiveObject not found!");
		}

		obj.OnUseWith += new InteractiveObject.OnDropHandler(OnUsewithListener);
		obj.OnStateRestored += new System.Action<IItemData> (OnStateRestoredListener);
	}

	void OnDestroy() {
		if(obj != null) {
			obj.OnStateRestored -= new System.Action<IItemData> (OnStateRestoredListener);
			obj.OnUseWith -= new InteractiveObject.OnDropHandler(OnUsewithListener);
		}
	}

	void OnEnable() {
		// lock yourself away if you were deleted recently
		if(obj != null && obj.deleted) {
			gameObject.SetActive(false);
		}
	}

	void OnStateRestoredListener (IItemData idata) {
		Query query = Query.Create(idata);
		// The item data's base entry is a configuration key; its value is parsed as a dice
		// expression.
		dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")));
	}

	/// <summary>
	/// Returns false for a null, disabled or unwalkable cell or when AddToWorld fails; true means
	/// the item was placed and the explosion has started.
	/// </summary>
	private bool OnUsewithListener(InteractiveObject obj, GameObject user, Target target) {

		Vector3 loc = target.asPosition();
		Cell cell = Dungeon.active.grid.WorldToCell(loc);

		if(cell == null || !cell.Enabled || !cell.Walkable) {
			return false;
		}

		if(obj.AddToWorld(loc, false)) {
			transform.position = cell.ToWorld () + worldOffset;
			transform.rotation = Quaternion.Euler (worldOrientation);
			transform.localScale = new Vector3 (worldScale, worldScale, worldScale);
			obj.deleted = true;
			StartCoroutine (Explode());
			return true;
		}

		return false;
	}

	IEnumerator Explode() {

		// remove visuals
		Renderer[] res = GetComponentsInChildren<Renderer>();
		foreach(Renderer r in res) {
			r.enabled = false;
		}

		// deliver predamage effect
		if(spawnEffect != null) {
			Vector3 spawnloc = transform.position;
			spawnloc.y = 0; // better safe than
			GameObject spawned = Instantiate(spawnEffect, spawnloc, Quaternion.identity);
			spawned.transform.parent = transform;
		}

		// play sound
		MasterAudio.PlaySound3DFollowTransform(AudioParameters.BarrelHiss, transform);

		// delay allows damage feedback to show up visually
		if(predelay > 0) {
			yield return new WaitForSeconds(predelay);
		}

		// deliver explosion effect
		foreach(GameObject eff in effects) {
			GameObject next = Instantiate(eff, transform.position, eff.transform.rotation);
		}

		MasterAudio.StopAllSoundsOfTransform(transform);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.BarrelExplo, transform.position);

		// deal damage
		foreach(Character character in Dungeon.active.Characters) {
			Cell location = Dungeon.active.grid.WorldToCell(character.transform.position);
			int dx = Mathf.Abs(location.Col - obj.Owner.Col);
			int dy = Mathf.Abs(location.Row - obj.Owner.Row);
			if(Mathf.Max(dx, dy) <= range) {
				character.TakeDamage(new Damage(dice.Roll(0), DamageType.Fire));
			}
		}

		// Only floors of the dynamite's own room are checked, so breakables in other rooms within
		// range are untouched.
		if(obj.Owner != null) {
			foreach(Cell c in obj.Owner.room.floors) {
				IBreakable b = c.GetOccupantOfType<IBreakable>();
				if(b == null) continue;
				int dx = Mathf.Abs(c.Col - obj.Owner.Col);
				int dy = Mathf.Abs(c.Row - obj.Owner.Row);
				if(Mathf.Max(dx, dy) <= range) {
					b.Break(HitType.Explosion);
				}
			}
		}

		// Removed from the world only after all damage is dealt, since the range checks read
		// obj.Owner.
		obj.RemoveFromWorld();
		gameObject.SetActive(false);

	}

}
