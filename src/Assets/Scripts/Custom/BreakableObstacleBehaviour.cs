/*
 * Makes an obstacle that blocks its grid cell and breaks only under explosion hits. On breaking it
 * unblocks the cell, leaves the world, plays an optional effect, may drop a pebble, and
 * deactivates. Its memento stores the deleted flag and, while intact, the cell coordinates.
 * Restoring a memento does nothing.
 */
using UnityEngine;
using DataStore2;
using DataStore;

public class BreakableObstacleBehaviour : MonoBehaviour, Originator<ITrapData>, IBreakable {
	private InteractiveObject obj;
	private bool deleted = false;

	/// <summary>
	/// Compared with Random.Range(0f, 1f) using &lt;=. For example, 1 always drops, and 0.25 drops
	/// when the roll is at most 0.25.
	/// </summary>
	[SerializeField]
	private float pebbleDropChance = 0;

	public GameObject breakEffectPrefab;

	public bool Broken
	{
		get { return deleted; }
	}

	void Awake()
	{
		this.obj = GetComponent<InteractiveObject>();
		if (this.obj == null)
		{
			Debug.LogError("No InteractiveObject found!");
		}

		this.obj.AddToWorld(transform.position, true);
		this.obj.Owner.SetBlocked(true);
		this.obj.SetUsableType(ConsumableType.None | ConsumableType.Rock);
	}


	//*****************************************************************
	//	ACTION
	//*****************************************************************

	public void Break(HitType type = HitType.Normal)
	{
		if (this.deleted)
		{
			return;
		}

		// Every hit except an explosion leaves the obstacle intact.
		if (type != HitType.Explosion)
		{
			return;
		}
		
		this.obj.Owner.SetBlocked(false);

		// remove interactive object from system
		this.obj.RemoveFromWorld();
		// Set before any spawning, so a later Break call returns at the first check.
		this.deleted = true;

		if (breakEffectPrefab != null)
		{
			Instantiate(breakEffectPrefab, transform.position, breakEffectPrefab.transform.rotation);
		}


		if (UnityEngine.Random.Range(0f,1f) <= this.pebbleDropChance)
		{
			GameObject item;

			Dungeon.active.CreateItem("pebble__setA_001_geo_pre", out item);
			if (item != null)
			{
				item.transform.position = transform.position;

				InteractiveObject spawnedObj = item.GetComponent<InteractiveObject>();

				if (spawnedObj != null)
				{
					Dungeon.active.ThrowToGround(spawnedObj, transform.position);
				}
			}
		}

		// set game object inactive
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Saved state is never applied back to this obstacle.
	/// </summary>
	void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
	{
	}

	void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
	{
		// Writes into the state object returned by GetState; coordinates are written only while
		// the obstacle still stands.
		ITrapData state = memento.GetState();
		state.deleted = this.deleted;

		if (!state.deleted)
		{
			state.x = this.obj.Owner.Col;
			state.y = this.obj.Owner.Row;
		}
	}

}
