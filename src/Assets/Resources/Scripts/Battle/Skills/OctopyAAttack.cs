/*
 * Summons a cloud above the actor that drifts toward the target and strikes with lightning at
 * fixed intervals. Each strike damages every other character near the cloud's cell. OnPreDelay
 * turns the animation bool on, and DeInit turns it off and removes any cloud still alive.
 * OnPostDelay spawns the cloud and starts MoveCloud on the combat component. MoveCloud runs for
 * duration seconds of frame time or until the target or cloud is gone. cloudGo is the state shared
 * between these methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OctopyAAttack : Skill
{
	protected Animator animator;
    protected Character character;
    protected CombatBehaviour combat;
    protected CharacterMovement2 movement;

    public float cloudSpeed = 1f;
    public float cloudYOffset = 1f;
    public GameObject cloudPrefab;
    public GameObject lightningEffectPrefab;
    public float lightningRange = 2f;
    public float lightningInterval = 0.75f;
    GameObject cloudGo;
    
    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        // Missing components are only logged, and Init carries on.
        if (animator == null) {
            Debug.LogError("No animator using OctopyAttack");
        }
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null) {
            Debug.LogError("No movement using OctopyAttack");
        }
        combat = actor.GetComponent<CombatBehaviour>();
        if (combat == null) {
            Debug.LogError("No combat using OctopyAttack");
        }
        character = actor.GetComponent<Character>();
        if (character == null) {
            Debug.LogError("No character using OctopyAttack");
        }
    }

    protected override bool OnPreDelay()
    {
        animator.Set(animationTrigger, true);
        return true;
    }

    protected override bool OnPostDelay()
    {
        if (actor == null) {
            return false;
        }

        // The cloud is raised by cloudYOffset above the actor; with the default of 1 it sits one
        // unit higher.
        cloudGo = Instantiate(cloudPrefab, actor.transform.position + new Vector3(0f, cloudYOffset, 0f), cloudPrefab.transform.rotation);

        combat.StartCoroutine(MoveCloud());

        return true;
    }

    IEnumerator MoveCloud() {
        float elapsed = 0;
        float attackTime = 0;

        Transform cloudTr = cloudGo.transform;
        // The target's transform is read once, but the loop still checks the target itself every
        // frame.
        Transform targetTr = target != null ? target.transform : null;

        while (true) {
            if (elapsed >= duration) {
                break;
            }
            if(target == null || cloudTr == null) {
                break;
            }
            Vector3 cloudPosition = cloudTr.position;
            // The cloud's height is zeroed before aiming at the target, and the lightning prefab
            // also spawns at this ground-level point.
            cloudPosition.y = 0f;
            var dir = (targetTr.position - cloudPosition).normalized;
            cloudGo.transform.position += dir * cloudSpeed * Time.deltaTime;

            // attackTime starts at 0, so the first strike comes on the first frame. After that one
            // comes every lightningInterval. With duration 3 and interval 0.75 that gives about
            // four strikes, near 0, 0.75, 1.5 and 2.25 seconds.
            if(attackTime <= 0f) {
                Cell cloudCell = Dungeon.active.grid.WorldToCell(cloudTr.position);
                var victims = Dungeon.active.Characters;
                foreach (var v in victims)
                {
                    if (v == character) {
                        continue;
                    }
                    // Squared distances are compared, measured from the centre of the cloud's
                    // cell. A lightningRange of 2 hits characters with a squared distance under 4.
                    if ((v.transform.position - cloudCell.ToWorld()).sqrMagnitude < lightningRange * lightningRange)
                    {
                        DamageVictim(v, GetDamage());
                    }                   

                }
                if(lightningEffectPrefab != null) {
                    Instantiate(lightningEffectPrefab, cloudPosition, Quaternion.identity);   
                }
                attackTime = lightningInterval;
            }
			// Waits one frame, then advances both timers by that frame's time.
			yield return null;
            elapsed += Time.deltaTime;
            attackTime -= Time.deltaTime;
        }
        // Reached on timeout or when the target or cloud is gone.
        Destroy(cloudGo);
    }

    public override void DeInit()
    {
        if(animator != null) {
            animator.Set(animationTrigger, false);
        }
        if(cloudGo != null) {
            Destroy(cloudGo);
        }
    }
}
