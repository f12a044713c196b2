/*
 * Runs an explosive barrel trap. It blocks its grid cell, and when used it hides its mesh, plays a
 * bounce effect and a hiss for bounceDuration, then spawns an explosion. It deals fire damage
 * rolled from its configured dice to living characters within damageRadius in the same room, and
 * breaks unbroken breakables on that room's floor cells within range. The used flag is the shared
 * state: it stops a second explosion, reports Broken, marks the save entry deleted, and makes a
 * re-enabled barrel remove itself.
 */
using System.Collections;
using System.Linq;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;
using UnityEngine;

public class ExplosionBarrelTrapBehaviour : MonoBehaviour, Originator<ITrapData>, IBreakable, IRuneBreakable
{
    public float damageRadius;
    public float bounceDuration;
    public float explosionDuration;
    public GameObject barrelBouncePrefab;
    public GameObject barrelExplosionPrefab;

    InteractiveObject obj;
    Dice dice;

    private bool used = false;

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();

        if (obj == null)
        {
            Debug.LogError("No interactive object component found!");
        }

        if (barrelBouncePrefab == null)
        {
            Debug.LogError("No barrel bounce prefab!");
        }

        if (barrelExplosionPrefab == null)
        {
            Debug.LogError("No barrel explosion prefab!");
        }

        // Instantiated copies carry Unity's "(Clone)" suffix, which is stripped so the name
        // matches its Trap_cnf row.
        var query = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")));
        obj.SetUsableType(ConsumableType.None | ConsumableType.Enemy);
    }

    private void Start()
    {
        if (obj.Owner != null)
        {
            obj.Owner.SetBlocked(true);
        }
    }

    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
    {
    }

    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
    {
        var state = memento.GetState();

        state.deleted = used;

        if (!state.deleted)
        {
            state.x = obj.Owner.Col;
            state.y = obj.Owner.Row;
        }
    }

    private void OnEnable()
    {
        obj.OnUse += OnUseListener;

        // A barrel that was already used when it is re-enabled unblocks its cell, leaves the world
        // and deactivates instead of coming back.
        if (used)
        {
            if (obj.Owner != null)
            {
                obj.Owner.SetBlocked(false);
            }
            obj.RemoveFromWorld();
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        obj.OnUse -= OnUseListener;

        if (obj.Owner != null && used)
        {
            obj.Owner.SetBlocked(false);
        }

        if (MasterAudio.SafeInstance != null)
        {
            MasterAudio.StopAllSoundsOfTransform(transform);
        }
    }

    bool OnUseListener(InteractiveObject obj, GameObject user)
    {
        // used is set before the coroutine starts, so repeat uses return false while the blast is
        // still pending.
        if (used) return false;
        used = true;
        Dungeon.active.RemoveInteractive(obj);
        StartCoroutine(ExplodeBarrel());
        return true;
    }

    IEnumerator ExplodeBarrel()
    {
        // Hides the barrel's own renderers. The bounce prefab is parented to the barrel so it
        // stands in for it and moves with it.
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = false;
        }

        var bounceGo = Instantiate(barrelBouncePrefab, transform.position, transform.rotation);
        bounceGo.transform.parent = transform;

        MasterAudio.PlaySound3DFollowTransform(AudioParameters.BarrelHiss, transform);

        yield return new WaitForSeconds(bounceDuration);

        Destroy(bounceGo);
        MasterAudio.StopAllSoundsOfTransform(transform);
        MasterAudio.PlaySound3DFollowTransform(AudioParameters.BarrelExplo, transform);

        var explosionGo = Instantiate(barrelExplosionPrefab, transform.position, transform.rotation);
        explosionGo.transform.parent = transform;

        var pos = transform.position;
        // Squared distances avoid square roots. The test is strict, so with damageRadius 3 a
        // character 2.5 away (6.25 < 9) is hit but one exactly 3 away is not.
        var sqrDamageRadius = damageRadius * damageRadius;

        foreach (var c in Dungeon.active.Characters)
        {
            if (c.Is(Character.State.Dead)) continue;

            var room = Dungeon.active.grid.WorldToRoom(c.transform.position);

            if (room != obj.Owner.room) continue;

            if ((pos - c.transform.position).sqrMagnitude < sqrDamageRadius)
            {
                c.TakeDamage(new Damage(dice.Roll(), DamageType.Fire));
            }
        }

        //Damage adjacent breakables
        var cells = obj.Owner.room.floors.Where(c => (pos - c.ToWorld()).sqrMagnitude < sqrDamageRadius);

        // The barrel's own cell is skipped and occupants already broken are left alone, so a
        // barrel caught in range is broken only once.
        foreach (var cell in cells)
        {
            if (cell == obj.Owner) continue;

            var breakable = cell.GetOccupantOfType<IBreakable>();

            if (breakable != null && !breakable.Broken)
            {
                breakable.Break(HitType.Explosion);
            }
        }

        RemoveBarrel();
    }

    void RemoveBarrel()
    {
        // Without an owner cell there is nothing to unblock or remove.
        if (obj.Owner == null) return;

        obj.Owner.SetBlocked(false);
        obj.RemoveFromWorld();
    }

    public bool Broken
    {
        get { return used; }
    }

    /// <summary>
    /// Breaking goes through the InteractiveObject's Use with no user rather than exploding
    /// directly.
    /// </summary>
    public void Break(HitType type = HitType.Normal)
    {
        if (obj != null)
        {
            obj.Use(null);
        }
    }
}
