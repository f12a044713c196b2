/*
 * Deals repeated damage to victims standing on one chosen cell. Each frame Perform advances two
 * timers. Whenever interval has elapsed, it keeps only victims whose position maps to cell and
 * damages them, until duration runs out or the stop event fires. Cell and victims are set from
 * outside before Perform. InitEffect anchors position effects to that cell's room, and Init and
 * DeInit create and clear the stop event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreLinq;
using UnityEngine;
using Extensions;

public class SingleCellIntervalDamageSkill : Skill
{
    public float interval;
    [HideInInspector]
    public IEnumerable<Character> victims;
    public Cell cell;

    public override void Init()
    {
        base.Init();

        // A fresh StopEvent on each Init lets outside code end the loop early; DeInit clears it
        // again.
        this.stop = new StopEvent();
    }

    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay())
            return false;

        if (cell == null)
            return false;

        return true;
    }

    public override IEnumerator Perform()
    {
        // 1. Pre delay

        if (!OnPreDelay())
        {
            Debug.LogWarning("Bailing out at OnPreDelay");
            yield break;
        }

        // 1.1 Spawn all effects at OnPreDelay

        var onPreEffects = effects.FindAll(p => p.condition == EffectCondition.OnPreDelay);
        foreach (var effect in onPreEffects)
        {
            activeEffects.Add(CreateEffect(effect, null));
        }

        float t = 0;
        float intervalTime = 0;

        while (true)
        {
            if (stop.IsStopped)
                break;

            if (t >= duration)
                break;

            // intervalTime starts at 0, so the first tick lands after interval seconds, not at
            // start. With interval 0, damage applies every frame.
            if (intervalTime >= interval)
            {
                // A lazy filter evaluated during this call, so positions are read fresh at each
                // tick.
                var victimsInCell = victims.Where(e =>
                {
                    var c = Dungeon.active.grid.WorldToCell(e.transform.position);
                    return c == cell;
                });

                DamageVictims(victimsInCell, GetDamage());
                intervalTime = 0;
            }
            yield return null;

            t += Time.deltaTime;
            intervalTime += Time.deltaTime;
        }
    }

    protected override void InitEffect(SkillEffect effect, GameObject target)
    {
        base.InitEffect(effect, target);

        var posEffect = effect as PositionEffect;
        if (posEffect != null)
        {
            posEffect.position = cell.ToWorld();
            posEffect.StopOnDisable = false;

            // Parented to the room that holds the cell, so the effect moves and deactivates with
            // that room's object.
            effect.gameObject.transform.parent = cell.room.gameObject.transform;
        }
    }

    public override void DeInit()
    {
        base.DeInit();
        this.stop = null;
    }
}
