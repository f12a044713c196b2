/*
 * Makes the actor play a block. Setup caches the actor's Animator and loadout and fixes the
 * cooldown. After the skill's delay, the animation trigger fires and a block sound plays at the
 * actor's position.
 */
using UnityEngine;
using PathologicalGames;
using TMPro;
using DarkTonic.MasterAudio;
using Extensions;

public class ForgABlock : Skill
{
    protected Animator animator;

    private CharacterLoadout loadout;

    public float cooldownOverride = 1f;

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        loadout = actor.GetComponent<CharacterLoadout>();

        if (loadout == null)
        {
            Debug.LogWarning("No character loadout!");
        }

        // Set after base.Init, so the inspector value replaces any cooldown the base setup chose.
        cooldown = cooldownOverride;
    }

    protected override bool OnPostDelay()
    {
        if (actor == null)
        {
            return false;
        }

        if (animator != null)
        {
            animator.Set(animationTrigger);
        }

        MasterAudio.PlaySound3DAtVector3(AudioParameters.Block, actor.transform.position);

        return true;
    }
}
