/*
 * Arms a trap on cells around it; a step on one of those cells or a rune hit starts a countdown
 * and then an explosion. The explosion deals rolled fire damage to living characters in the trap's
 * room within damageRadius, and breaks breakable occupants of floor cells in that radius. Start
 * subscribes to each trigger cell's OnEnter, Trigger runs the countdown and blast, and RemoveTrap
 * takes the object out of the world and unsubscribes. The activated and deleted flags are read by
 * the enter listener, Break and Broken, so the blast cannot start twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DataStore;
using UnityEngine;

public class ProximityTrapBehaviour : MonoBehaviour, DataStore.Originator<DataStore2.ITrapData>, IRuneBreakable
{
	private InteractiveObject obj;
	public List<GameObject> explosionPrefabs = new List<GameObject>();
	public int triggerRange = 1;
	public float delay = 1.5f;
	public float damageRadius = 1f;
	public float normalBeepDelay = 1f;
	public float activeBeepDelay = 0.2f;
	public AudioParameters normalBeep = AudioParameters.BeepA;
	public AudioParameters activeBeep = AudioParameters.BeepB;
	public bool beep = true;
	private bool activated;
	private bool deleted;
	private Dice dice;
	private List<Cell> triggerCells;
	private GameObject trap;
	public GameObject idlePrefab;
	public GameObject activatedPrefab;

	public bool ignoreFlying;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError ("No interactive object found!");
		}
		// The config row is found by the object's name with "(Clone)" stripped, so instances share
		// their prefab's row. Its "base" value is parsed as the damage dice.
		Query query = Query.Create ("Trap_cnf", name.Replace ("(Clone)", string.Empty));
		dice = Dice.Parse (Configurations.FindValue<string> (query.Get ("base")));

		obj.SetUsableType(ConsumableType.None | ConsumableType.Enemy | ConsumableType.Pebble);
	}
	
	void Start ()
	{
		if (obj.Owner == null)
		{
			Debug.LogError ("Trap not in world!");
		}
		triggerCells = new List<Cell> ();
		// A positive range collects Floor and Door cells within that radius. Zero or less falls
		// back to the trap's own cell alone.
		if (triggerRange > 0) {
			triggerCells.AddRange (Grid.GetCellsInRadius (transform.position, triggerRange, c => c.IsAnyType (Cell.Type.Floor | Cell.Type.Door)));
		}
        else
        {
            triggerCells.Add(obj.Owner);
        }

		RegisterListeners ();

		if (idlePrefab == null) {
			Debug.LogError ("No idle prefab assigned for ProximityTrap!");
		}
		trap = Instantiate (idlePrefab, transform.position, transform.rotation);
		trap.transform.parent = transform;
	}



	void Originator<DataStore2.ITrapData>.SetMemento(Memento<DataStore2.ITrapData> memento)
	{
	}

	void Originator<DataStore2.ITrapData>.CreateMemento(Memento<DataStore2.ITrapData> memento)
	{
		var state = memento.GetState ();
		state.deleted = deleted;
        if (!state.deleted)
        {
            state.x = obj.Owner.Col;
            state.y = obj.Owner.Row;
        }
	}

	void OnEnable()
	{
		// An activated trap that was not yet removed is taken out on re-enable without exploding.
		// Deactivating its GameObject stops the Trigger coroutine, so that coroutine may never
		// have finished.
		if (activated && !deleted) {
			RemoveTrap ();
		}

		if (beep) {
			StartCoroutine (NormalBeep ());
		}
	}

	void OnDestroy()
	{
		UnregisterListeners ();
	}

	void RegisterListeners ()
	{
		if (triggerCells == null)
			return;

		foreach (Cell cell in triggerCells) {
			cell.OnEnter += OnCellEnterListener;
		}
	}

	void UnregisterListeners ()
	{
		if (triggerCells == null)
			return;

		foreach (Cell cell in triggerCells) {
			cell.OnEnter -= OnCellEnterListener;
		}
	}

	void OnCellEnterListener (Cell cell)
	{
		
		if (activated || deleted)
		{
			return;
		}

		if (ignoreFlying)
		{
			Character character = cell.Reserver.GetComponent<Character>();
			if (character != null && character.IsFlying)
			{
				return;
			}
		}

		StartCoroutine (Trigger ());
	}

	IEnumerator NormalBeep ()
	{
		yield return null;
		while (!activated)
		{
			MasterAudio.PlaySound3DAtVector3 (normalBeep, transform.position);
			yield return new WaitForSeconds (normalBeepDelay);
		}
	}

	IEnumerator ActivatedBeep ()
	{
		while (activated && !deleted)
		{
			MasterAudio.PlaySound3DAtVector3 (activeBeep, transform.position);
			yield return new WaitForSeconds (activeBeepDelay);
		}
	}

	IEnumerator Trigger ()
	{
		// This is set before the first yield, so cell entries and rune hits during the countdown
		// are ignored. It also ends the idle beep loop.
		activated = true;
		if (activatedPrefab != null) {
			Destroy (trap);
			trap = Instantiate (activatedPrefab, transform.position, transform.rotation);
		    trap.transform.parent = transform;
		}
		if (beep)
		{
			StartCoroutine(ActivatedBeep());
		}

		yield return new WaitForSeconds (delay);
		foreach (GameObject prefab in explosionPrefabs)
		{
			Instantiate(prefab, transform.position, prefab.transform.rotation);
		}
		Vector3 position = transform.position;
		// Distances are compared squared. For example, damageRadius 1.5 gives 2.25: a character
		// 1.4 away (1.96) is hit, and one exactly 1.5 away (2.25) is not.
		float sqrDamageRadius = damageRadius * damageRadius;
		foreach (Character ch in Dungeon.active.Characters)
		{
			if (ch.Is(Character.State.Dead)) continue;
			Room room = Dungeon.active.grid.WorldToRoom(ch.transform.position);
			// Characters in another room are skipped even when they are within the radius.
			if (room != obj.Owner.room) continue;
			if ((position - ch.transform.position).sqrMagnitude < sqrDamageRadius)
			{
				ch.TakeDamage(new Damage(dice.Roll(), DamageType.Fire));
			}
		}
		IEnumerable<Cell> cells = obj.Owner.room.floors.Where(c => (position - c.ToWorld()).sqrMagnitude < sqrDamageRadius);
		foreach (Cell cell in cells)
		{
			// The trap's own cell is skipped, so its occupant is not broken.
			if (cell == obj.Owner) continue;
			IBreakable breakable = cell.GetOccupantOfType<IBreakable>();
			if (breakable != null && !breakable.Broken)
			{
				breakable.Break(HitType.Explosion);
			}
		}

		RemoveTrap ();
	}

	void RemoveTrap ()
	{
		obj.RemoveFromWorld ();
		Destroy (this.trap);
		trap = null;
		deleted = true;

		UnregisterListeners ();

		// Nulling the list after unsubscribing turns later Register and Unregister calls into
		// no-ops.
		triggerCells.Clear ();
		triggerCells = null;
	}

	#region IBreakable implementation
	public void Break(HitType type = HitType.Normal)
	{
		// Only rune hits set the trap off. Normal and explosion hits are ignored, so one blast
		// does not chain into another trap.
		if (activated || deleted || type != HitType.Rune)
			return;
		StartCoroutine (Trigger ());
	}

	public bool Broken {
		get {
			return deleted || activated;
		}
	}
	#endregion
}
