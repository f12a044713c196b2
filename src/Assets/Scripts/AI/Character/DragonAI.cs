/*
 * DragonRoar and DragonAttack are timed actions driven by their Perform coroutines. The roar
 * waits, shakes the main camera, plays the roar animation and sound, then re-registers the enemy
 * as an interactive with the dungeon. The attack starts a skill and holds until that skill ends.
 * Both classes look up their components in Init, so Init has to run before Perform.
 */
using System.Collections;
using UnityEngine;
using Extensions;

public class DragonRoar : Action
{
    Animator animator;
    public AnimationParameters roarTrigger;
    public float delay = 2.0f;
    public float shakeDuration = 1.0f;
    public float shakeInterval = 0.01f;
    public float shakeMagnitude = 0.3f;
    public float roarDelay = 0.2f;

    public override void Init()
    {
        base.Init();
        this.animator = actor.GetComponentInChildren<Animator>();
    }

    public override IEnumerator Perform()
    {
        yield return new WaitForSeconds(this.delay);
        var camera = Camera.main.GetComponent<CameraMovementDungeon>();
        if (camera != null)
        {
            camera.Shake(shakeDuration, shakeInterval, shakeMagnitude);
        }
        yield return new WaitForSeconds(this.roarDelay);
        this.animator.Set(roarTrigger);
        yield return new WaitForSeconds(0.25f);
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.DragonRoarA, this.actor.transform.position);

        var eb = animator.GetComponentInParent<EnemyBehaviour>();
        if (eb != null)
        {
            Dungeon.active.SetInteractiveActive(eb, false);
            Dungeon.active.RemoveInteractive(eb);
            Dungeon.active.AddInteractive(eb);
            Dungeon.active.SetInteractiveActive(eb, true);
        }


        // This wait fills the rest of duration after roarDelay and the fixed 0.25 s, e.g. duration
        // 3 and roarDelay 0.2 leave 2.55 s.
        yield return new WaitForSeconds(this.duration - roarDelay - 0.25f);
    }
}

public class DragonAttack : Action
{
    public Skill skill;
    public GameObject target;
    CombatBehaviour combat;

    public override void Init()
    {
        base.Init();
        this.combat = actor.GetComponent<CombatBehaviour>();
        if (combat == null)
        {
            Debug.LogError("No combatbehaviour found!");
        }
    }

    public override IEnumerator Perform()
    {
        combat.UseSkill(skill, target);
        // Yields one frame at a time, so the action lasts exactly as long as the combat component
        // reports the skill in use.
        while (combat.IsSkillInUse(skill))
        {
            yield return null;
        }
    }
}
