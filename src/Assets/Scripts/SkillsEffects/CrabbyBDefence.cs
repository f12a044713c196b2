/*
 * Shell-block defence that, after its first run, stays dormant until its character takes damage.
 * While blocking, incoming damage is zeroed and marked blocked, and an optional share is reflected
 * to the attacker as pure damage. The enemy is also made non-interactive. Perform keeps the block
 * while the target stays within safeDistance, for up to duration, and then clears the block
 * animation. DeInit undoes this and resets the trigger, so each block needs a fresh hit.
 */
using System.Collections;
using Extensions;
using UnityEngine;
using DarkTonic.MasterAudio;

public class CrabbyBDefence : Skill
{
    protected CharacterMovement2 movement;
    protected EnemyBehaviour enemyBeh;
    protected CombatBehaviour combat;
    protected Character character;
    protected Animator animator;
    public float reflectAmount = 0f;

    public GameObject blockEffectPrefab;
    
    private bool initialized;
    private bool active;
    private float checkInterval = 0.1f;
    public float safeDistance = 3f; // если враг дальше этого, можно вставать
    public float wakeUpDelay = 0.5f;

    public AnimationParameters blockBool = AnimationParameters.OpenBool;
    

    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
        enemyBeh = actor.GetComponent<EnemyBehaviour>();
        combat = actor.GetComponent<CombatBehaviour>();
        character = actor.GetComponent<Character>();
        animator = actor.GetComponent<Animator>();
    }
    
    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay())
        {
            return false;
        }

        // The first run of the passive skill only subscribes to damage events and turns the skill
        // into a Default one; returning false makes Perform exit without blocking.
        if (!initialized && type == Skill.Type.Passive)
        {
            character.OnCharacterTakeDamage += CharacterTakeDamageListener;
            initialized = true;
            type = Skill.Type.Default;
            return false;
        }

        // active is set by CharacterTakeDamageListener and cleared in DeInit, so a block starts
        // only after damage taken since the last DeInit.
        if (!active)
        {
            return false;
        }

        character.OnBlockCheck += BlockCheckListener;

        if (animator != null)
        {
            animator.Set(animationTrigger);
            animator.Set(blockBool, true);
        }

        if (enemyBeh != null)
        {
            Dungeon.active.SetInteractiveActive(enemyBeh, false);
        }

        return true;
    }
    
    private void CharacterTakeDamageListener(Damage damage)
    {
        if (active) return;
        
        active = true;
    }

    public override IEnumerator Perform()
    {
        if (!OnPreDelay())
        {
            yield break;
        }

        float t = 0f;
        while (true)
        {
            // Polls every checkInterval seconds; t counts only those waits, so duration is checked
            // in 0.1 s steps.
            if (target == null || t > duration)
            {
                break;
            }

            if ((target.transform.position - actor.transform.position).magnitude > safeDistance)
            {
                break;
            }

            yield return new WaitForSeconds(checkInterval);
            t += checkInterval;
        }

        if (animator != null)
        {
            animator.Set(blockBool, false);
        }

        yield return new WaitForSeconds(wakeUpDelay);
    }
    
    public override void DeInit()
    {
        base.DeInit();

        if (enemyBeh != null && active)
        {
            Dungeon.active.SetInteractiveActive(enemyBeh, true);
        }
        active = false;

        // Removing a handler that was never added has no effect on a C# event, so this also covers
        // runs where OnPreDelay returned before subscribing.
        character.OnBlockCheck -= BlockCheckListener;
    }
    
    private void BlockCheckListener(Skill attack, ref Damage damage)
    {
        if (aggr != Aggression.Any)
        {
            return;
        }
        
        // Reflection is computed before the damage is zeroed below. For example, 40 incoming with
        // reflectAmount 0.25 sends 10 pure damage back after the attack's own delay.
        if (reflectAmount > 0)
        {
            Damage dmg = new Damage(damage.Total * reflectAmount, DamageType.Pure);
            
            var attacker = attack.actor.GetComponent<Character>();
            if (attacker != null && combat != null)
            {
                combat.StartCoroutine(DealDamage(attacker, dmg, attack.delay));
            }
        }

        damage.MultiplyDamage(0f);
        damage.MakeBlocked();
        
        MasterAudio.PlaySound3DAtVector3(AudioParameters.ShellBlockHit, actor.transform.position);
        if (blockEffectPrefab != null)
        {
            Instantiate(blockEffectPrefab, actor.transform.position, actor.transform.rotation);
        }
    }
    
    IEnumerator DealDamage(Character enemy, Damage damage, float damageDelay)
    {
        if (damage.Total <= 0)
        {
            yield break;
        }
            
        if (damageDelay > 0f)
        {
            yield return new WaitForSeconds(damageDelay);
        }
        DamageVictim(enemy, damage);
    }
}
