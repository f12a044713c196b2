/*
 * Places a trap where this item is used. The target position must map to an existing grid cell
 * that is enabled and walkable. That cell must also hold no bear, spike or proximity trap.
 * Otherwise the use is refused and the item is kept.
 */
using UnityEngine;

public class ProxyTrapBehaviour : MonoBehaviour
{
	private InteractiveObject obj;
	public GameObject trapPrefab;

	void Awake()
	{
		if (trapPrefab == null)
		{
			Debug.LogError ("No trap prefab assigned!");
		}
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("No interactive object attached!");
		}
	}

	/// <summary>
	/// Subscriptions follow the enabled state, so a disabled object does not react to use.
	/// </summary>
	void OnEnable()
	{
		obj.OnUseWith += new InteractiveObject.OnDropHandler(OnUseWithListener);
	}

	void OnDisable()
	{
		obj.OnUseWith -= new InteractiveObject.OnDropHandler(OnUseWithListener);
	}

	bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target)
	{
		Cell cell = Dungeon.active.grid.WorldToCell(target.position);
		if (cell == null || !cell.Enabled || !cell.Walkable)
		{
			return false;
		}
		if (cell.GetOccupantOfType<BearTrapBehaviour>() || cell.GetOccupantOfType<SpikeTrapBehaviour>() || cell.GetOccupantOfType<ProximityTrapBehaviour>())
		{
			return false;
		}

		Vector3 position = cell.ToWorld();
		// The item is flagged deleted before the trap is created, and this flag stays set whatever
		// AddToWorld later returns.
		obj.deleted = true;
		GameObject go = null;
		Dungeon.active.CreateTrap(trapPrefab, out go);
		// The trap stays inactive while it is moved to the cell centre and registered, and is
		// activated only afterwards. The result of AddToWorld becomes the result of the use.
		go.SetActive(false);
		go.transform.position = position;
		InteractiveObject trapObj = go.GetComponent<InteractiveObject>();
		bool added = trapObj.AddToWorld(position, true);
		go.SetActive(true);
		return added;
	}
}
