/*
 * Makes a grid object that blocks its cell until it is used once, and then breaks it. On that use
 * it spawns the breaking prefabs, frees and leaves the cell, throws loot, and deactivates itself.
 * The broken flag and the loot value are saved and restored through mementos, and the cell
 * coordinates are saved only while the object is intact. Break forwards any hit to the
 * InteractiveObject's Use with no user. The indicator getters return the inspector values
 * unchanged.
 */
using System.Collections.Generic;
using DataStore;
using DataStore2;
using UnityEngine;

[RequireComponent(typeof(InteractiveObject))]
public class BreakableBehaviour : MonoBehaviour, Originator<IBreakableData>, IBreakable, IRuneBreakable, IIndicatorOffset
{
	public List<GameObject> breakingPrefabs = new List<GameObject>();

	private InteractiveObject obj;
	/// <summary>
	/// Guards against a second use, and is also the value the memento stores.
	/// </summary>
	private bool broken = false;

	// Serializable.
	private int value = 0;

	[HideInInspector]
	public LootTable<LTGameObject> lootTableItems;
	[HideInInspector]
	public LootTable<LTGameObject> lootTableGold;

	public bool overrideIndicatorCOG;
	public float indicatorHeightOffset = 0f;
	public Vector3 indicatorScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Copies only the broken flag and value; cell blocking and active state stay as Awake left
	/// them.
	/// </summary>
	public void SetMemento(Memento<IBreakableData> memento)
	{
		IBreakableData state = memento.GetState();
		this.broken = state.broken;
		this.value = state.value;
	}

	public void CreateMemento(Memento<IBreakableData> memento)
	{
		IBreakableData state = memento.GetState();
		state.broken = this.broken;
		state.value = this.value;

		// A broken object has already left the world, so its cell is recorded only while it is
		// intact.
		if (!this.broken)
		{
			state.x = this.obj.Owner.Col;
			state.y = this.obj.Owner.Row;
		}

		memento.SetState(state);
	}

	void Awake()
	{
		this.obj = GetComponent<InteractiveObject>();
		if (this.obj == null)
		{
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		// Registers at the current position and blocks the cell, so nothing can enter it until the
		// object breaks.
		this.obj.AddToWorld(this.transform.position, true);
		this.obj.Owner.SetBlocked(true);
		this.obj.SetUsableType(ConsumableType.None | ConsumableType.Enemy);
	}

	void OnEnable()
	{
		this.obj.OnUse += OnUseListener;
	}

	void OnDisable()
	{
		this.obj.OnUse -= OnUseListener;
	}

	private bool OnUseListener(InteractiveObject obj, GameObject user)
	{
		// Returning false reports that a repeated use did nothing.
		if (this.broken == true)
		{
			return false;
		}
		foreach (GameObject prefab in this.breakingPrefabs)
		{
			Instantiate(prefab, this.transform.position, prefab.transform.rotation);
		}
		this.broken = true;

		// Unblocks the cell before leaving the world, so the cell is not left blocked by a removed
		// object.
		this.obj.Owner.SetBlocked(false);
		this.obj.RemoveFromWorld();

		this.ThrowToUser(user);

		// Deactivating triggers OnDisable, which unsubscribes this listener.
		this.gameObject.SetActive(false);

		return true;
	}

	private void ThrowToUser(GameObject user)
	{
		// Without an item table the method returns early, so no gold, items or special drop are
		// thrown either.
		if (lootTableItems == null)
		{
			Debug.LogWarning("Loot table not set for breakable behaviour");
			return;
		}

		// Always throw golds.
		Dungeon.active.ThrowLoot(lootTableGold, lt => lt.QueryCost(cost: value, count: 10), this.transform.position);

		// Random chance to throw non-gold items.
		if (SheetUtils.breakableDropChance() > PseudoRandom._instance.NextFloat())
		{
			// Drops when the sheet chance is above the random roll. For example, a chance of 0.3
			// with a roll of 0.5 gives no item.
			Dungeon.active.ThrowLoot(lootTableItems, lt => lt.Query(1, 1, Dungeon.active.throwCache), this.transform.position);
		}

		// The special droppable is checked on every break, whether or not the item roll succeeded.
		var item = SheetUtils.GetSpecialDroppable();
		if (item != null)
		{
			GameObject spawned;

			Dungeon.active.CreateItem(item, out spawned);
			spawned.transform.position = this.transform.position;

			var spawnedInteractiveObj = spawned.GetComponent<InteractiveObject>();
			Dungeon.active.ThrowToGround(spawnedInteractiveObj);
		}
	}

	public bool Broken
	{
		get
		{
			return broken;
		}
	}

	public void Break(HitType type = HitType.Normal)
	{
		// Break ignores the hit type, so any hit breaks this object.
		if (this.obj != null)
		{
			this.obj.Use(null);
		}
	}

	public float GetHeightOffset()
	{
		return indicatorHeightOffset;
	}

	public Vector3 GetScale()
	{
		return indicatorScale;
	}

	public bool OverrideCOG()
	{
		return overrideIndicatorCOG;
	}
}
