/*
 * Drives a health or mana lamp that sits on a blocked grid cell. When used, it flies a trail to
 * the character and then heals or restores mana by its stored value. The value field is the shared
 * state: Awake fills it from maxValue, SetMemento may overwrite it, CreateMemento saves it, and a
 * value of 0 makes the lamp inactive. Non-endless lamps empty at the moment of use, while inUse
 * blocks another use until the trail coroutine has applied its amount.
 */
using System.Collections;
using System.Collections.Generic;
using DataStore;
using DataStore2;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class HealthLampBehaviour : MonoBehaviour, Originator<IInstanceData>, IIndicatorOffset
{
    public enum Type
    {
        Health, Mana
    }

    private InteractiveObject obj;
    public GameObject activeEffect;
    public GameObject trailPrefab;
    public List<GameObject> usedEffectPrefabs = new List<GameObject>();
    public bool endless = false;
    public bool overrideIndicatorCOG = false;
    public float indicatorHeightOffset = 0;
    public Type type = Type.Health;
    public int maxValue;
    public float effectsYOffset = 0;
    public AnimationCurve trailHeightCurve = AnimationCurve.Linear(0, 0, 1, 1);
    AnimationCurve trailCurve = AnimationCurve.Linear(0, 0, 1, 1);

    GameObject trail;

    /// <summary>
    /// Holds -1 until Awake runs; a saved negative value restores to maxValue.
    /// </summary>
    private int value = -1;
    bool inUse = false;

    public Vector3 indicatorScale = new Vector3(1, 1, 1);
    public float trailDuration = 0.5f;

    private void Awake()
    {
        obj = GetComponent<InteractiveObject>();

        if (obj == null)
        {
            Debug.LogError("No interactiveObject found!");
        }

        obj.AddToWorld(transform.position);
        obj.Owner.SetBlocked(true);
        value = maxValue;
    }

    private void Start()
    {
        // If the lamp is already empty when Start runs, for example restored with 0, it starts
        // unlit and removed from interaction.
        if (value == 0)
        {
            if (activeEffect != null)
            {
                activeEffect.SetActive(false);
            }

            Dungeon.active.SetInteractiveActive(obj, false);

            Dungeon.active.RemoveInteractive(obj);
        }
    }

    void Originator<IInstanceData>.SetMemento(Memento<IInstanceData> memento)
    {
        IInstanceData state = memento.GetState();
        value = state.value;
        if (value < 0) value = maxValue;
    }

    void Originator<IInstanceData>.CreateMemento(Memento<IInstanceData> memento)
    {
        IInstanceData state = memento.GetState();
        state.value = value;
        memento.SetState(state);
    }

    private void OnEnable()
    {
        obj.OnUse += OnUseListener;
    }

    private void OnDisable()
    {
        obj.OnUse -= OnUseListener;

        // Drops a trail left mid-flight and clears inUse so a re-enabled lamp can be used again.
        if (trail != null)
        {
            Destroy(trail);
            trail = null;
        }

        inUse = false;
    }

    bool OnUseListener(InteractiveObject obj, GameObject user)
    {
        if (value <= 0 || inUse)
        {
            // This check shouldn't be nescessary but makes it more safe.
            return false;
        }

        var ch = user.GetComponent<Character>();

        if (ch == null)
        {
            return false;
        }

        switch (type)
        {
            case Type.Health:
                // A full character is turned away with a message, and the lamp keeps its value.
                if (ch.hitpoints >= ch.hitpointsMax)
                {
                    UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.health_full);
                    return false;
                }
                break;
            case Type.Mana:
                if (ch.mana >= ch.manaMax)
                {
                    UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.mana_full);
                    return false;
                }
                break;
        }

        // The current value is passed as an argument before a non-endless lamp is zeroed below, so
        // the coroutine still applies the full amount: a 50-point lamp heals 50 even though value
        // is already 0.
        StartCoroutine(Trail(ch, value));

        if (!endless)
        {
            value = 0;
            Dungeon.active.SetInteractiveActive(obj, false);
            Dungeon.active.RemoveInteractive(obj);
        }

        return true;
    }


    IEnumerator Trail(Character ch, float value)
    {
        inUse = true;

        // Endless lamps keep their active effect on.
        if (activeEffect != null && !endless)
        {
            activeEffect.SetActive(false);
        }

        if (trailPrefab != null)
        {
            trail = Instantiate(trailPrefab, transform.position,
                Quaternion.identity);
            // Waiting on the translation holds back the effects and the heal until the trail
            // reaches the character. Without a trailPrefab they happen at once.
            yield return StartCoroutine(Utils.TranslateGameObject(trail,
                ch.gameObject,
                Vector3.zero,
                trailHeightCurve,
                trailCurve,
                trailDuration));
        }

        Vector3 pos = ch.gameObject.transform.position;
        pos.y += effectsYOffset;

        foreach (GameObject prefab in usedEffectPrefabs)
        {
            Instantiate(prefab,
                    pos,
                    Quaternion.identity);
        }

        Destroy(trail);
        trail = null;

        switch (type)
        {
            case Type.Health:
                ch.Heal(value);
                break;

            case Type.Mana:
                ch.ReplenishMana(value);
                break;
        }

        MasterAudio.PlaySound3DAtVector3(AudioParameters.Heal, ch.transform.position);

        inUse = false;
    }

    /// <summary>
    /// The IIndicatorOffset values come straight from the inspector fields.
    /// </summary>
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
