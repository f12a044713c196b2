/*
 * Places a spike visual on every floor cell of the room that owns this object and watches those
 * cells while the component is enabled. Awake registers the object in the world, builds the
 * cell-to-visual list and parses the damage dice from configuration. OnEnable and OnDisable add
 * and remove the enter handler on each cell. Each enter starts a coroutine that waits, plays the
 * cell's particles and damages the character reserving that cell, then stops the particles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataStore;
using DataStore2;
using UnityEngine;

public class TunnelSpikesTrap : MonoBehaviour, Originator<ITrapData>
{
    #region Fields

    /// <summary>
    /// Pairs one floor cell with the spike visual placed on it, so an enter event can find the
    /// visual to fire.
    /// </summary>
    private class Trap
    {
        public Cell cell;
        public GameObject gameObject;
    }

    public GameObject spikeTrapPrefab;
    public float triggerDelay = 0.25f;
    public float reTriggerDelay = 1;

    private InteractiveObject obj;
    private List<Trap> traps = new List<Trap>();
    private Dice dice;

    #endregion

    #region Memento

    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
    {
        
    }

    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
    {
    }

    #endregion

    #region Unity
    private void Awake()
    {
        if (spikeTrapPrefab == null)
        {
            Debug.LogError("No viz prefab for spike trap!");
        }

        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object component found!");
        }

        // Registration comes before the loop, which reads obj.Owner.room to find the floor cells.
        obj.AddToWorld(transform.position, true);

        foreach (Cell cell in obj.Owner.room.floors)
        {
            var t = new Trap();
            t.gameObject = Instantiate(spikeTrapPrefab, cell.ToWorld(), transform.rotation);
            t.gameObject.transform.parent = transform;
            t.cell = cell;
            traps.Add(t);
        }


        // The lookup key is the object name without "(Clone)", so a spawned copy reads the same
        // configuration row as its prefab; the "base" value is a dice expression that is parsed
        // once and rolled on each hit.
        Query q = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        dice = Dice.Parse(Configurations.FindValue<string>(q.Get("base")));
    }

    private void OnEnable()
    {
        foreach (var trap in traps)
        {
            trap.cell.OnEnter += OnCellEnterListener;
        }
    }

    private void OnDisable()
    {
        foreach (var trap in traps)
        {
            trap.cell.OnEnter -= OnCellEnterListener;
        }
    }

    #endregion

    #region Private

    private void OnCellEnterListener(Cell cell)
    {
        // Matching is by cell reference; a cell that belongs to none of these traps gives null and
        // is ignored.
        var trap = traps.FirstOrDefault(t => t.cell == cell);
        if (trap != null)
        {
            // Every enter starts its own coroutine, so two enters within triggerDelay +
            // reTriggerDelay run overlapping sequences on one visual.
            StartCoroutine(SpringSpikes(trap));
        }
    }

    private IEnumerator SpringSpikes(Trap trap)
    {
        yield return new WaitForSeconds(triggerDelay);

        var ps = trap.gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var c in ps)
        {
            c.Play();
        }

        // Damage lands after triggerDelay and hits whoever reserves the cell at that moment, not
        // necessarily the one who entered.
        DamageCell(trap.cell);

        yield return new WaitForSeconds(reTriggerDelay);

        foreach (var c in ps)
        {
            c.Stop();
            c.Clear();
        }
    }

    private void DamageCell(Cell cell)
    {
        // An unreserved cell, or a reserver without a Character component, takes no damage; a hit
        // is Pure damage from a fresh dice roll.
        if (!cell.IsReserved)
        {
            return;
        }

        Character character = cell.Reserver.GetComponent<Character>();
        if (character == null)
        {
            return;
        }

        character.TakeDamage(new Damage(dice.Roll(), DamageType.Pure));
    }

    #endregion
}
