/*
 * Drives a pendulum trap that damages whoever reserves its cell. Awake parses a damage dice from
 * trap configuration, keyed by the object's name. Restoring a memento uses the stored parameters
 * to pick a neighbouring wall cell, spawns the pendulum prefab there facing the trap cell, and
 * collects its animators and particle systems. Start subscribes to the owner cell's enter event.
 * Each entry while the trap is idle springs it: the animations are triggered, damage is rolled
 * after damageDelay, and the particles play until duration ends.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;
using Extensions;
using UnityEngine;

public class PendulumBehaviour : MonoBehaviour 
    ,Originator<ITrapData> 
{ 
    public GameObject pendulumPrefab;
    private InteractiveObject obj;
    private Dice dice;
    private bool active;
    public float damageDelay = 1f;
    public float duration = 3f;
    private List<Animator> animators = new List<Animator>();
    private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

    #region Unity Callbacks

    private void Awake() {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No interactive object component found!");
        }

        if(pendulumPrefab == null) {
            Debug.LogError("No pendulumPrefab assgined!");
        }

        // Instantiated copies carry a (Clone) suffix, which is stripped so the query matches the
        // configured trap name.
        Query query = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        dice = Dice.Parse(Configurations.FindValue<string>(
            query.Get("base")), 0);
    }

    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento) {
        ITrapData data = memento.GetState();
        InitializeTrap(data.parameters);
    }

    /// <summary>
    /// Saving writes nothing; trap state is only read back.
    /// </summary>
    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento) {
    }
    #endregion

    private void InitializeTrap (int parameters) {
        Cell source = Dungeon.active.grid.WorldToCell(transform.position);
        if(source == null) {
            Debug.LogError("Could not determine cell for pendulum!");
            return;
        }

        // The stored integer is reinterpreted as a NeighborMask and must name a neighbour that
        // GetNeighbor can resolve, or no pendulum is spawned.
        NeighborMask direction = (NeighborMask)parameters;
        Cell cell = source.GetNeighbor(direction);
        if(cell == null) {
            Debug.LogError("Could not determine wall cell!");
            return;
        }

        GameObject go = Instantiate(pendulumPrefab, cell.ToWorld(), Quaternion.identity);
        // Faces from the wall cell toward the trap cell.
        go.transform.rotation = Quaternion.LookRotation((source.ToWorld() - cell.ToWorld()).normalized);
        go.transform.parent = transform;

        animators.AddRange(go.GetComponentsInChildren<Animator>(true));
        particleSystems.AddRange(go.GetComponentsInChildren<ParticleSystem>(true));
    }

    void Start () {
        if(obj.Owner != null) {
            obj.Owner.OnEnter += OnCellEnterListener;
        }
    }
 
    void OnDestroy () {
        if(obj.Owner != null) {
            obj.Owner.OnEnter -= OnCellEnterListener;
        }
    }

    private void OnCellEnterListener(Cell cell) {
        // Entries during a running sequence are ignored, because active is cleared only when the
        // coroutine finishes.
        if(active) return;
        StartCoroutine(SpringTrap());
    }

    private IEnumerator SpringTrap () {
        active = true;
        foreach(Animator animator in animators) {
            animator.Set(AnimationParameters.OpenTrigger);
        }
        MasterAudio.PlaySound3DAtVector3(AudioParameters.BeepA, transform.position);
        yield return new WaitForSeconds(damageDelay);
        if(obj.Owner.Reserver != null) {
            Character ch = obj.Owner.Reserver.GetComponent<Character>();
            if(ch != null) {
                // Only the Character reserving the trap cell when the delay ends is hit, with Pure
                // damage from the configured dice.
                ch.TakeDamage(new Damage(dice.Roll(), DamageType.Pure));
            }
        }
        foreach(ParticleSystem ps in particleSystems) {
            ps.Play();
        }
        // Waits out the rest of duration; with the defaults of 1 and 3, the particles run for 2
        // seconds after the hit.
        yield return new WaitForSeconds(duration - damageDelay);
        foreach(ParticleSystem ps in particleSystems) {
            ps.Stop();
            ps.Clear();
        }

        active = false;
    }
}
