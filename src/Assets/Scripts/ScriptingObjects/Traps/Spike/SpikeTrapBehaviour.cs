/*
 * A single spike trap on the cell that owns this object. Spring runs one sequence: wait
 * triggerDelay, play the particles and a 3D sound, damage the character reserving the owner cell,
 * wait duration, then stop the particles and re-arm. The sprung flag turns away calls made while a
 * sequence runs. The sensor and interval components in this document drive it by calling Spring.
 */
using System.Collections;
using System.Collections.Generic;
using DataStore;
using DataStore2;
using Extensions;
using UnityEngine;

public class SpikeTrapBehaviour : MonoBehaviour, Originator<ITrapData>
{
    #region Fields

    public GameObject spikeTrapPrefab;
    public float triggerDelay = 0.25f;
    public float duration = 1;
    public bool isFlyingImmune = true;

    private InteractiveObject obj;
    private GameObject spikeTrap;
    private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
    private Dice dice;

    private bool sprung = false;

    #endregion

    #region Properties

    public bool Sprung
    {
        get { return sprung; }
    }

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
        // The visual is spawned at this object's position, and its particle systems are cached
        // once for every later spring.
        spikeTrap = Instantiate(spikeTrapPrefab, transform.position, transform.rotation);
        spikeTrap.transform.parent = transform;
        particleSystems.AddRange(spikeTrap.GetComponentsInChildren<ParticleSystem>());

        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object component found!");
        }

        // Same configuration lookup as the tunnel trap: the name without "(Clone)" picks the row
        // whose "base" value holds the damage dice.
        Query q = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        dice = Dice.Parse(Configurations.FindValue<string>(q.Get("base")));
    }

    private void OnEnable()
    {
        // Deactivating the GameObject stops its coroutines, which can leave sprung true
        // mid-sequence; clearing it here re-arms the trap.
        sprung = false;
    }

    #endregion

    #region Public

    public void Spring()
    {
        // Calls made during the triggerDelay + duration window are dropped, not queued.
        if (sprung)
        {
            return;
        }
        
        StartCoroutine(SpringSpikes());
    }

    #endregion

    #region Private

    private IEnumerator SpringSpikes()
    {
        // Set before the first wait, so a second Spring in the same frame is already rejected.
        sprung = true;

        yield return new WaitForSeconds(triggerDelay);

        foreach (var c in particleSystems)
        {
            c.Play();
        }
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.SpikeTrap, transform.position);

        // The cell damaged is the owner cell this object sits on.
        DamageCell(obj.Owner);

        yield return new WaitForSeconds(duration);

        foreach (var c in particleSystems)
        {
            c.Stop();
            c.Clear();
        }

        sprung = false;
    }

    private void DamageCell(Cell cell)
    {
        if (!cell.IsReserved)
        {
            return;
        }

        Character character = cell.Reserver.GetComponent<Character>();
        if (character == null)
        {
            return;
        }

        // With isFlyingImmune on (the default), flying characters take no damage.
        if (isFlyingImmune && character.IsFlying)
        {
            return;
        }

        character.TakeDamage(new Damage(dice.Roll(), DamageType.Pure));
    }

    #endregion
}
