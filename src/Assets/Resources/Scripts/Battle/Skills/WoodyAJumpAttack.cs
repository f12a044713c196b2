/*
 * Makes a jump attack that marks the target's cell and waits an anticipation period. It then leaps
 * to that cell, or, when the cell is a door or reserved, lunges to just short of it. Damage goes
 * to the original target if it stayed near the mark, otherwise to anyone touching the landing
 * spot. Perform drives the timing itself: it turns toward the cell, calls OnPreDelay, and fires
 * timed effects by delay across three windows. OnPostDelay is called between the second and third
 * windows. The hit flag, decided when anticipation ends, selects OnPostDelay's damage branch.
 * DeInit clears the arrow and the marker.
 */
using System.Collections;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

public class WoodyAJumpAttack : Skill
{
	protected CharacterMovement2 movement;
	protected CombatBehaviour combat;
	protected Character character;
	protected Animator animator;
	protected Character victim;
	public float hitAreaRadius = 0.1f;
    public AnimationCurve missPositionCurve;
	/// <summary>
	/// Scales the unit vector toward the cell for the lunge end point. The default of -0.2 stops
	/// the actor 0.2 units short of the cell centre, on its own side.
	/// </summary>
	public float hitPositionCompensation = -0.2f;
	public float missAnimationDuration;
	public AnimationCurve hitPositionCurve;
	public float hitAnimationDuration;
	public float anticipationDuration = 1f;
	public AnimationParameters anticipationTrigger;
	public AnimationParameters hitBool;
	float _attackDelay;
	public GameObject attackArrowPrefab;
	public GameObject attackMarkerPrefab;
	private StopEvent markerStopEvent;
	private GameObject attackArrow;
	private Cell targetCell;

    /// <summary>
    /// Recomputed in each Perform when anticipation ends and read by OnPostDelay.
    /// </summary>
    private bool hit = true;
	public float hitPuffDelay;
	public float missPuffDelay;
	public GameObject landPuffPrefab;

	public float latentDuration;


	public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
        combat = actor.GetComponent<CombatBehaviour>();
        character = actor.GetComponent<Character>();
        // The victim is taken from the target once, at Init.
        victim = target.GetComponent<Character>();
		// For example, delay 0.5 with anticipationDuration 1 puts the damage 1.5 seconds into
		// Perform's timeline.
		_attackDelay = delay + anticipationDuration;
	}

    protected override bool OnPreDelay()
    {
		if (target == null) {
			return false;
		}

		if(movement != null) {
			// Relies on Perform having set targetCell first.
			movement.Orient(targetCell.ToWorld());
		}
        
		if (animator != null && anticipationTrigger != 0) {
			animator.Set(anticipationTrigger);
		}

		if (attackMarkerPrefab != null)
		{
			markerStopEvent = new StopEvent();
			// Stored so that DeInit can stop the marker if the skill is cut short.
			Targeting.TargetCell(targetCell, attackMarkerPrefab, anticipationDuration, latentDuration, markerStopEvent);
		}

		if (attackArrowPrefab)
        {
            Quaternion attackArrowRotation = Quaternion.LookRotation(targetCell.ToWorld() - actor.transform.position);
            attackArrow = Instantiate(attackArrowPrefab, targetCell.ToWorld(), attackArrowRotation);
        }
        return base.OnPreDelay();
    }

    protected override bool OnPostDelay()
    {
		if (actor == null || target == null) {
			return false;
		}

		// On a hit only the original victim takes damage, and this is checked before targetCell.
		if (victim != null && hit){
			DamageVictim(victim, GetDamage());
		}
        
		if(targetCell == null){
            return false;
        }

        // On a miss, each character except the actor whose hitbox meets a hitAreaRadius circle at
        // the landing cell is damaged, so a victim that stayed close can still be hit.
        if (!hit) {
            Vector3 missPosition = targetCell.ToWorld();
            var characters = Dungeon.active.Characters;
            foreach (var c in characters) {
                if (c == character) {
                    continue;
                }
                if (Utils.IntersectsCircleRect(new Circle(missPosition, hitAreaRadius), c.HitBoxWorld)) {
                    DamageVictim(c, GetDamage());
                }
            }
        }
        return true;
    }

    public override IEnumerator Perform()
    {
		if (actor == null)
		{
			Debug.LogError("Actor is null, cannot proceed.");
			yield break;
		}
        
		if (movement == null) {
			yield break;
		}
        
        // The target's cell is captured now, so the jump aims here even if the target moves later.
        targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        yield return movement.StartCoroutine(movement.OrientCoroutine(targetCell.ToWorld()));

        if(!OnPreDelay()) {
			Debug.LogWarning("Bailing out at OnPreDelay");
			yield break;
		}
        
        var preEffects = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach(var e in preEffects) {
			activeEffects.Add(CreateEffect(e));
		}

		var sortedEffects = effects.FindAll(p => p.condition == EffectCondition.Time).OrderBy(p => p.delay);
        var effectEnumerator = sortedEffects.GetEnumerator();
        // The loops below each stop at a null Current. Each waits only the time since the last
        // fired effect and defers effects due after its window.
        effectEnumerator.MoveNext();

        float delay = 0;

        while (effectEnumerator.Current != null)
        {
            float newDelay = effectEnumerator.Current.delay;
            if (newDelay > anticipationDuration)
                break;

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current));
            if (!effectEnumerator.MoveNext())
            {
                // A fresh, unadvanced enumerator replaces the spent one so later windows do not
                // fire the last effect a second time.
                effectEnumerator = sortedEffects.GetEnumerator();
                break;
            }
        }

        if (delay <= anticipationDuration)
        {
            // Tops up the wait to exactly anticipationDuration, when the jump starts.
            yield return new WaitForSeconds(anticipationDuration - delay);
            delay = anticipationDuration;
            if(target == null) {
                hit = false;
            }
            else {
                // With a radius of 0.1, a target that drifted 0.3 from the cell centre counts as a
                // miss.
                hit = (targetCell.ToWorld() - target.transform.position).magnitude < hitAreaRadius;
            }
            
            bool bounce = true;
            // Only a cell that is neither a door nor reserved is jumped onto. Otherwise the actor
            // lunges toward it and bounce stays true.
            if( !targetCell.IsType(Cell.Type.Door) && !targetCell.IsReserved){
			    movement.Teleport(targetCell, 0f, missAnimationDuration, missPositionCurve, AnimationCurve.Linear(0f, 0f, 0f, 0f));
                bounce = false;
            }
            else {
                Vector3 bounceOffset = (targetCell.ToWorld() - actor.transform.position).normalized * hitPositionCompensation;
                combat.StartCoroutine(Utils.TranslateGameObject(actor, actor.transform.position, targetCell.ToWorld() + bounceOffset, null, hitPositionCurve, hitAnimationDuration));
            }
            
            // The hit animation covers both hits and bounces, so the miss animation follows only a
            // real jump that missed. The puff delay follows the same choice.
            bool hitAnimation = hit ? true : bounce;
            animator.Set(hitBool, hitAnimation);

            animator.Set(animationTrigger);

			if (hitAnimation) {
				combat.StartCoroutine(CreateLandingPuff(hitPuffDelay));
			}
			else {
				combat.StartCoroutine(CreateLandingPuff(missPuffDelay));
			}

			if (attackArrow != null) {
				Destroy(attackArrow);
			}
        }

        while (effectEnumerator.Current != null) {
            float newDelay = effectEnumerator.Current.delay;
            
            if (newDelay > _attackDelay) {
                break;
            }

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current));
            
            if (!effectEnumerator.MoveNext()) {
                effectEnumerator = sortedEffects.GetEnumerator();
                break;
            }
        }
        
        // Pads the wait so OnPostDelay runs at _attackDelay.
        if (delay < _attackDelay) {
			yield return new WaitForSeconds(_attackDelay - delay);
            delay = _attackDelay;
		}

		if(!OnPostDelay()) {
			Debug.LogWarning("Bailing out at OnPostDelay");
			yield break;
		}

        while (effectEnumerator.Current != null) {
            float newDelay = effectEnumerator.Current.delay;
            
            if (newDelay > duration) {
                break;
            }

            yield return new WaitForSeconds(newDelay - delay);
            delay = newDelay;
            activeEffects.Add(CreateEffect(effectEnumerator.Current));
            
            if (!effectEnumerator.MoveNext())
            {
                break;
            }
        }

        // For example, duration 2 with anticipation 1 ends the skill 3 seconds in.
        float adjDuration = duration + anticipationDuration;

        if (delay < adjDuration)
        {
            yield return new WaitForSeconds(adjDuration - delay);
        }

        if(target != null) {
            yield return movement.StartCoroutine(movement.OrientCoroutine(target.transform.position));
        }
    }

    /// <summary>
    /// Started on the combat component. After the delay it spawns the puff where the actor stands
    /// then, and skips it if the actor no longer exists.
    /// </summary>
    private IEnumerator CreateLandingPuff(float delay) {
        yield return new WaitForSeconds(delay);
        if (actor == null) {
            yield break;
        }
        if(landPuffPrefab != null) {
            Instantiate(landPuffPrefab, actor.transform.position, landPuffPrefab.transform.rotation);
        }
        
    }

    /// <summary>
    /// Removes the arrow if no landing happened, and stops the marker.
    /// </summary>
    public override void DeInit()
    {
        base.DeInit();

        if (attackArrow != null) {
            Destroy(attackArrow);
        }
		if (markerStopEvent != null) {
			markerStopEvent.Stop();
			markerStopEvent = null;
		}
    }
}
