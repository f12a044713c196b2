/*
 * A shell defence skill that stays idle until the character first takes damage. It then closes the
 * shell through an animator bool and blocks hits while that bool is set. Perform keeps the shell
 * closed until the target leaves or the duration runs out, then opens it again.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using Extensions;
using UnityEngine;

public class CrabbyADefence : Skill
{
    protected CharacterMovement2 movement;
    protected CombatBehaviour combat;
    protected Character character;
    protected Animator animator;
    public AnimationParameters defenceTrigger;
    
    public GameObject blockEffectPrefab;
    
    /// <summary>
    /// initialized records that the damage listener is hooked. active turns true on the first
    /// damage and is cleared by DeInit.
    /// </summary>
    private bool initialized;
    private bool active;

    /// <summary>
    /// Seconds between distance checks, and also the time added per loop.
    /// </summary>
    private float checkInterval = 0.1f;
    public float safeDistance = 3f; // если враг дальше этого, можно вставать
    public float wakeUpDelay = 0.5f;

    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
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

        // In passive mode the first call only hooks the damage listener and becomes a Default
        // skill, so this call never starts the defence.
        if (!initialized && type == Skill.Type.Passive)
        {
            character.OnCharacterTakeDamage += CharacterTakeDamageListener;
            initialized = true;
            type = Skill.Type.Default;
            return false;
        }

        // Until damage arrives, this sets the cooldown counter to 0.5 and refuses to fire.
        if (!active)
        {
            cooldownCounter = 0.5f;
            return false;
        }

        character.OnImmunityCheck += OnImmunityCheckListener;

        if (animator != null)
        {
            animator.Set(animationTrigger, true);

            if (defenceTrigger != AnimationParameters.Undefined)
            {
                animator.Set(defenceTrigger);
            }
        }

        return true;
    }
    
    private bool OnImmunityCheckListener()
    {
        // Blocks only while the shell bool is set; with no animator, every check blocks.
        if (animator != null && !animator.GetBool(animationTrigger))
        {
            return false;
        }

        ScrollingCombatText.Show(actor.transform.position, CombatMessageType.Blocked);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.ShellBlockHit, actor.transform.position);
        if (blockEffectPrefab != null)
        {
            Instantiate(blockEffectPrefab, actor.transform.position, actor.transform.rotation);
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

            // With a duration of 1, t must exceed 1, which takes about 11 checks of 0.1 s.
            float t = 0f;
            while (true)
            {
                if (target == null || t > duration)
                {
                    break;
                }

                // The enemy is more than safeDistance away in world space, so the shell may open.
                if ((target.transform.position - actor.transform.position).magnitude > safeDistance)
                {
                    break;
                }

                yield return new WaitForSeconds(checkInterval);
                t += checkInterval;
            }

            // Clearing the bool makes later immunity checks fail even though the listener stays
            // hooked.
            if (animator != null)
            {
                animator.Set(animationTrigger, false);
            }

            yield return new WaitForSeconds(wakeUpDelay);
    }
    
    public override void DeInit()
    {
        base.DeInit();

        // The skill now waits for fresh damage before it defends again.
        active = false;
        
        character.OnImmunityCheck -= OnImmunityCheckListener;
    }
}
