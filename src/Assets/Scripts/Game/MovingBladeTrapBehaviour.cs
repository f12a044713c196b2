/*
 * Drives a blade that slides back and forth along a straight run of grid cells and damages
 * characters it touches. SetMemento calls InitializeTrap, which reads the damage dice from
 * configuration, finds the end cells, spawns the blade as a child and picks a random speed. Update
 * moves the blade and tests every character against it, and relies on bladeTr having been set by
 * that earlier initialization. A per-character list, filled by DamageCharacter and emptied after
 * damageInterval, keeps one character from being hit again until that interval passes.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using DataStore;
using Extensions;
using DataStore2;

public class MovingBladeTrapBehaviour : MonoBehaviour 
    ,Originator<ITrapData> 
{
    public GameObject bladePrefab;
    public float bladeWidth = 0.25f;
    public float bladeLength = 1f;
    public float bladeMaxSpeed = 10f;
    public float bladeMinSpeed = 5f;
    public NeighborMask direction;
    public int forwards;
    public int backwards;
    public float damageInterval = 0.25f;
    private InteractiveObject obj;
    private Transform bladeTr;
    private Vector3 bladeDir;
    private float bladeSpeed = 10f;
    private Vector3 minPosition;
    private Vector3 maxPosition;
    private Dice dice;
    private List<Character> damagedCharacters = new List<Character>();

    private void InitializeTrap (int parameters) { 
        // The configuration key is the object's name without the "(Clone)" suffix Unity adds to
        // instantiated copies, so spawned traps look up their prefab's entry.
        Query query = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 0);

        Cell source = obj.Owner;
        // A negative distance steps the opposite way along direction. For example, backwards 2 and
        // forwards 3 give a track from two cells behind the owner to three ahead.
        Cell min = Dungeon.active.grid.GetNeighborAtDistance(source, direction, -backwards);
        Cell max = Dungeon.active.grid.GetNeighborAtDistance(source, direction, forwards);

        // If either end cell is missing, initialization stops here and no blade is spawned.
        if(min == null || max == null) { 
            Debug.LogError("Unable to determine min/max cell for blade!");
            return;
        }

        minPosition = min.ToWorld();
        maxPosition = max.ToWorld();
        bladeDir = Vector3.Normalize(maxPosition - minPosition);
        Vector3 position = source.ToWorld(); 
        // The blade starts on the owner cell, facing the max end.
        GameObject blade = Instantiate(bladePrefab, position, Quaternion.LookRotation(maxPosition - position));
        bladeTr = blade.transform;
        bladeTr.parent = transform;
        
        // The speed is picked once per trap, anywhere between bladeMinSpeed and bladeMaxSpeed.
        bladeSpeed = UnityEngine.Random.Range(bladeMinSpeed, bladeMaxSpeed);
    }

    #region Unity Callbacks

    private void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No interactive object component found!");
        }

        if(bladePrefab == null) {
            Debug.LogError("No bladePerfab assgined!");
        }
    }

    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento) {
        ITrapData data = memento.GetState();
        InitializeTrap(data.parameters);
    }

    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento) {
    }

    void OnEnable () {
        if(MasterAudio.SafeInstance != null) {
            MasterAudio.PlaySound3DFollowTransform(AudioParameters.BladeTrap, 
                transform);
        }
	}

    void OnDisable () {
        if(MasterAudio.SafeInstance != null) {
            MasterAudio.StopAllSoundsOfTransform(transform);
        }

        // Clearing the list here means characters that were cooling down can be hit straight away
        // after the trap is re-enabled.
        damagedCharacters.Clear();
    }
    
	void Update () {
        Vector3 position = bladeTr.position;
        // Progress along the track is measured as x + z, normalized between the two ends. For
        // example, with min at x=0, max at x=4 and the blade at x=3, n is 0.75. dt is positive
        // while moving toward max, so the direction flips only after passing an end while still
        // heading outward.
        float t = position.x + position.z;
        float min = minPosition.x + minPosition.z;
        float max = maxPosition.x + maxPosition.z;
        float n = (t - min) / (max - min);
        float dt = (bladeDir.x + bladeDir.z) / (max - min);
        if((n >= 1f && dt > 0f) || (n <= 0f && dt < 0f)) {
            bladeDir *= -1f;
        }

        position += bladeDir * bladeSpeed * Time.deltaTime;
        // Clamping to the box spanned by the two ends pulls back any overshoot from a large frame
        // step.
        position.x = Mathf.Clamp(position.x, Mathf.Min(minPosition.x, maxPosition.x), Mathf.Max(minPosition.x, maxPosition.x));
        position.z = Mathf.Clamp(position.z, Mathf.Min(minPosition.z, maxPosition.z), Mathf.Max(minPosition.z, maxPosition.z));
        bladeTr.position = position;
 
        foreach(Character ch in Dungeon.active.Characters) {
            // Characters still in their damage cooldown are skipped.
            if(damagedCharacters.Contains(ch)) {
                continue;
            }
            // The blade is a segment bladeLength long, centred on its position along the movement
            // direction. The hit test is done in the XZ plane against the squared width, which
            // avoids a square root.
            Vector3 start = position - bladeDir * 0.5f * bladeLength;
            Vector3 end = position + bladeDir * 0.5f * bladeLength;
            Vector3 target = ch.transform.position;
            float d = Utils.SqDistPointSegment(new Vector2(start.x, start.z), new Vector2(end.x, end.z), new Vector2(target.x, target.z));
            if(d < bladeWidth * bladeWidth) {
                StartCoroutine(DamageCharacter(ch));
            }
        }
	}

    private IEnumerator DamageCharacter (Character ch) {
        // Damage is rolled from the configured dice. The character stays in the cooldown list for
        // damageInterval seconds and can be hit again afterwards if still touching the blade.
        ch.TakeDamage(new Damage(dice.Roll(), DamageType.Pure));
        damagedCharacters.Add(ch);
        yield return new WaitForSeconds(damageInterval);
        damagedCharacters.Remove(ch);
    }
    #endregion
}
