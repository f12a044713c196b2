/*
 * A ground-target boss skill that strikes the cell under a target standing in the caster's room.
 * OnPreDelay locks that cell, schedules a delayed visual, plays the animation and places an
 * indicator. OnPostDelay removes the indicators and damages every other character whose hit box
 * overlaps a 0.5-radius circle at the cell's centre. DeInit destroys leftover indicators and
 * forgets the cell, and GetModifiers adds a slow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using TMPro;
using DarkTonic.MasterAudio;
using Extensions;

public class ForgDAttack : Skill
{
    protected CharacterMovement2 movement;
    protected Animator animator;
	protected CombatBehaviour combat;
	protected Character character;

    public GameObject indicatorPrefab;
    public GameObject effectPrefab;
    public Vector3 indicatorOffset = new Vector3(0, 0.1f, 0);
    public float indicatorDelay = 0.5f;
    public float effectDelay = 0.3f;

    public float slowDuration = 5f;
    public float slowScale = 0.4f;


    protected Damage skillDamage;
    protected Cell targetCell;
    protected List<GameObject> indicatorGos = new List<GameObject>();

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
		combat = actor.GetComponent<CombatBehaviour>();
		character = actor.GetComponent<Character>();
    }

    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay())
        {
            return false;
        }

        if (target == null)
        {
            return false;
        }

        var actorCell = Dungeon.active.grid.WorldToCell(actor.transform.position);
        var targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        // A target in another room cancels the cast before any visual, animation or indicator is
        // created.
        if (targetCell.room == actorCell.room)
        {
            this.targetCell = targetCell;
        }
        else
        {
            return false;
        }



        if (effectPrefab != null)
        {
            character.StartCoroutine(SpecialEffect(effectDelay, effectPrefab, this.targetCell.ToWorld()));
        }

        if (animator != null)
        {
            animator.Set(animationTrigger);
        }

        if (indicatorPrefab != null)
        {
            var go = Instantiate(indicatorPrefab,
                this.targetCell.ToWorld() + indicatorOffset,
                Quaternion.identity);
            var targetMarker = go.GetComponent<TargetMarker>();
            if (targetMarker != null)
            {
                // The marker gets the delay minus indicatorDelay: with delay 1.5 and
                // indicatorDelay 0.5 it receives 1.0.
                targetMarker.ChangeState(delay - indicatorDelay);
            }

            indicatorGos.Add(go);
        }

        return true;
    }

    protected override bool OnPostDelay()
    {
        if (!base.OnPostDelay())
        {
            return false;
        }

        if (actor == null)
        {
            return false;
        }

        foreach (var indicator in indicatorGos) {
            if (indicator != null)
            {
                Destroy(indicator);
            }
        }

        // Hits are tested against the cell locked at pre-delay, so a character that leaves it
        // before the delay ends is not hit.
        foreach (var player in Dungeon.active.Characters)
        {
            if (character == player)
            {
                continue;
            }

            var circle = new Circle(targetCell.ToWorld(), 0.5f);

            if (Utils.IntersectsCircleRect(circle, player.HitBoxWorld))
            {
                DamageVictim(player, GetDamage());
            }
        }

        return true;
    }

    public override void DeInit()
    {
        base.DeInit();
        foreach (var indicator in indicatorGos) {
            if (indicator != null) {
                Destroy (indicator);
            }
        }

        indicatorGos.Clear();
        targetCell = null;
    }

    private IEnumerator SpecialEffect(float delay, GameObject effect, Vector3 position)
    {
        yield return new WaitForSeconds(delay);
		// The visual is skipped if the skill is no longer in use after effectDelay, so an
		// interrupted cast leaves no effect behind.
		if (combat == null || !combat.IsSkillInUse(this))
        {
            yield break;
        }
        Instantiate(effect, position, Quaternion.identity);
    }

    protected override IEnumerable<Modifier> GetModifiers()
    {
        // Supplies a single SlowModifier built from slowDuration and slowScale.
        yield return new SlowModifier(slowDuration, slowScale, true);
    }

}
