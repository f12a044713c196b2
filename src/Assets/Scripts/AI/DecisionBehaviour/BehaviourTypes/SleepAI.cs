/*
 * Keeps the character asleep behind a shield while this behaviour is active. Init spawns the
 * shield as a child, PerformAction raises the Sleeping state and hands a SleepAction a
 * NotificationStop, and DeInit sets that stop flag, removes the shield and clears the state. While
 * the character sleeps, the immunity check reports immunity and the Tick coroutine heals it over
 * time.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Character))]
public class SleepAI : DecisionBehaviour, ITimedEvent
{
    Character character;
    public float regenRate;
    public int regenAmount;
    public GameObject shieldPrefab;
    public GameObject shieldOffEffectPrefab;
    /// <summary>
    /// Shared with the running SleepAction; setting its stop flag in DeInit ends that action.
    /// </summary>
    NotificationStop stop;
    GameObject shield;

    void Awake()
    {
        this.character = GetComponent<Character>();
        if (this.character == null) { Debug.LogError("No Character attached!"); }
    }

    void OnEnable()
    {
        this.character.OnImmunityCheck += OnImmunityCheckListener;
    }

    void OnDisable()
    {
        this.character.OnImmunityCheck -= OnImmunityCheckListener;
    }

    public override void Init()
    {
        base.Init();

        // Unity's overloaded null check makes a destroyed shield compare equal to null, so a later
        // Init creates a new one.
        if (shield == null && shieldPrefab != null)
        {
            shield = GameObject.Instantiate(shieldPrefab, transform.position, shieldPrefab.transform.rotation);
            shield.transform.parent = transform;
        }
    }

    public override Action PerformAction()
    {
        if (character.Is(Character.State.Sleeping))
        {
            return new NoAction { duration = 0.1f };
        }
        else
        {
            character.RaiseState(Character.State.Sleeping);
            stop = new NotificationStop();
            return new SleepAction { thought = Thought.Sleeping, duration = 0.1f, stop = stop };
        }
    }

    public override void DeInit()
    {
        base.DeInit();

        if (shieldOffEffectPrefab != null && gameObject.activeInHierarchy)
        {
            GameObject.Instantiate(shieldOffEffectPrefab, transform.position, shieldOffEffectPrefab.transform.rotation);
        }
        if (shield != null)
        {
            GameObject.Destroy(shield);
        }

        if (stop != null)
        {
            stop.stop = true;
        }
        stop = null;
        character.RemoveState(Character.State.Sleeping);
    }

    bool OnImmunityCheckListener()
    {
        if (!character.Is(Character.State.Sleeping))
        {
            return false;
        }
        ScrollingCombatText.Show(this.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.terms.shielded.ToUpper()));
        return true;
    }

    /// <summary>
    /// Heals regenAmount every regenRate seconds, e.g. 5 and 1.0 give 5 hit points per second. It
    /// ends at full hitpoints, or once the object is active and no longer sleeping.
    /// </summary>
    public IEnumerator Tick()
    {
        while (true)
        {
            if (character.hitpoints >= character.hitpointsMax)
            {
                yield break;
            }
            if (this.gameObject.activeInHierarchy && !character.Is(Character.State.Sleeping))
            {
                yield break;
            }
            character.Heal(regenAmount);
            yield return new WaitForSeconds(regenRate);
        }
    }
}
