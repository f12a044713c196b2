/*
 * Makes a dungeon chest that opens once when used and then either turns into an enemy or throws
 * loot out over time. The open, value and deleted flags are saved and restored through the memento
 * methods, together with the chest's grid cell. OnEnable subscribes the use handler. Opening
 * removes the chest from the dungeon's interactive objects and starts the ThrowLoots coroutine.
 * That coroutine spawns gold, sometimes random items and, on deep levels, wrenches, and finally
 * sets the lid's open state.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using DataStore;
using DataStore2;
using System.Collections.Generic;
using Extensions;

public class ChestBehaviour : MonoBehaviour, Originator<IChestData>
{
	public LootTable<LTGameObject> lootTableItems;
	public LootTable<LTGameObject> lootTableGold;

	public Animator lidAnimator;

	private InteractiveObject obj;
	/// <summary>
	/// Set when the chest turns into an enemy; here it is only stored in and restored from the
	/// memento.
	/// </summary>
	private bool deleted = false;
	private bool open = false;

	// Serializables.
	private int value = 0;

	public GameObject enemySpawnEffectPrefab;

	public void SetMemento(Memento<IChestData> memento)
	{
		IChestData state = memento.GetState();
		this.open = state.open;
		this.value = state.value;
		this.deleted = state.deleted;

		// A chest restored as already open is taken out of the interactive set so it cannot be
		// used again; Start then shows its lid open.
		if (this.open) {
			Dungeon.active.RemoveInteractive(this.obj);
		}
	}

	public void CreateMemento(Memento<IChestData> memento)
	{
		IChestData state = memento.GetState();
		state.open = this.open;
		state.value = this.value;
		state.deleted = this.deleted;

		// The saved position is the owning cell, Col as x and Row as y, not the transform
		// position.
		state.x = this.obj.Owner.Col;
		state.y = this.obj.Owner.Row;

		memento.SetState(state);
	}

	void Awake()
	{
		this.obj = GetComponent<InteractiveObject>();
		if (this.obj == null)
		{
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		this.obj.AddToWorld(transform.position, true);
	}

	void Start()
	{
		if (this.open && this.lidAnimator != null) {
			this.lidAnimator.Set(AnimationParameters.OpenBool, true);
		}
	}

	void OnEnable()
	{
		this.obj.OnUse += OnUseListener;
	}

	void OnDisable()
	{
		this.obj.OnUse -= OnUseListener;
	}


	//*****************************************************************
	//	ACTION
	//*****************************************************************

	bool OnUseListener(InteractiveObject obj, GameObject user)
	{
		if (this.open)
		{
			// An already opened chest still reports the use as handled but does nothing, so loot
			// is given only once.
			return true;
		}

		// The flag is set first, so any later use returns early, even while loot is still being
		// thrown.
		this.open = true;

		// Remove interactive object from the system.
		Dungeon.active.RemoveInteractive(obj);

		// Random chance to flip your friendly neighbourhood cursed chest.
		if (Random.Range(0f, 1f) < .03f)
		{
			// Roughly a 3% chance. If any lookup in this chain comes back null, the chest falls
			// through and opens normally.
			var creatorObject = GameObject.Find("DungeonCreator_pre");
			if (creatorObject != null)
			{
				var creator = creatorObject.GetComponent<DungeonCreator>();
				if (creator != null)
				{
					var enemyPrefab = creator.GetRandomEnemyPrefab();
					if (enemyPrefab != null)
					{
						var enemy = creator.CreateEnemy(enemyPrefab, this.obj.Owner);
						if (enemy != null)
						{
							if (enemySpawnEffectPrefab != null)
							{
								Instantiate(enemySpawnEffectPrefab, this.transform.position, this.transform.rotation);

							}
							MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroDie, transform.position);
							MasterAudio.PlaySound3DAtVector3(AudioParameters.DunDunDunn, transform.position);
							// The chest object stays in place but is hidden, and its cell is
							// marked unblocked, leaving the spawned enemy in the chest's spot.
							var renderers = this.GetComponentsInChildren<Renderer>();
							foreach (var renderer in renderers)
							{
								renderer.enabled = false;
							}

							this.obj.Owner.SetBlocked(false);
							this.deleted = true;
							// Returning here skips the lid animation, the open sound and all loot.
							return true;
						}
					}
				}
			}
		}

		if (this.lidAnimator != null)
		{
			this.lidAnimator.Set(AnimationParameters.OpenTrigger);
		}

		MasterAudio.PlaySound3DAtVector3(AudioParameters.ChestOpen, transform.position);

		StartCoroutine(ThrowLoots());

		return true;
	}

	IEnumerator ThrowLoots()
	{
		// Without an item table the coroutine ends at once, so no gold is thrown either.
		if (lootTableItems == null)
		{
			Debug.LogWarning("Loot table not set for big chest");
			yield break;
		}

		// Always randomize golds
		var golds = lootTableGold.QueryCost(cost: this.value, count: 10);
		foreach (var gold in golds)
		{
			// Entries named "null" are empty results from the table and are skipped without a
			// delay.
			if (gold.name == "null")
			{
				continue;
			}

			GameObject go;
			Dungeon.active.CreateItem(gold, out go);
			go.transform.position = transform.position;

			InteractiveObject obj = go.GetComponent<InteractiveObject>();
			Dungeon.active.ThrowFromChest(obj);

			// The 0.3 second pause makes each piece fly out one after another instead of all in
			// the same frame.
			yield return new WaitForSeconds(0.3f);
		}

		// Random chance to throw non-gold items.
		if (SheetUtils.chestDropChance() > PseudoRandom._instance.NextFloat())
		{
			//How many items in chest 
			int count = Random.Range(1, 3);
			//how many random items
			var items = lootTableItems.Query(count, 1, Dungeon.active.throwCache);
			// count is 1 or 2, because the integer Random.Range excludes its upper bound. The
			// dungeon's throw cache is passed to the query, and each thrown item is added to it
			// below.
			foreach (var item in items)
			{
				if (item.name == "null")
				{
					continue;
				}

				GameObject go;

				Dungeon.active.AddToCache(item);

				Dungeon.active.CreateItem(item, out go);
				go.transform.position = transform.position;

				InteractiveObject obj = go.GetComponent<InteractiveObject>();
				Dungeon.active.ThrowFromChest(obj);

				yield return new WaitForSeconds(0.3f);
			}
		}

		// awakening after level 15 chests spawn small wrenches
		if (DungeonState.ddata.level >= 16)
		{
			GameObject item;
			// Three wrenches are created and thrown to the ground in the same frame, with no pause
			// between them.
			for (int i = 0; i < 3; i++)
			{
				Dungeon.active.CreateItem("wrenchA__setA_001_geo_pre", out item);
				item.transform.position = transform.position;

				InteractiveObject io = item.GetComponent<InteractiveObject>();
				Dungeon.active.ThrowToGround(io);
			}
		}

		// This is needed - don't remove this! It fixes chest not despawning!
		yield return null;

		if (this.lidAnimator != null)
		{
			// The lid's open bool is set only after all loot has been thrown.
			this.lidAnimator.Set(AnimationParameters.OpenBool, true);
		}
	}
}
