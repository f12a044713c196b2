/*
 * Trigger points for skill effects, plus a serializable entry pairing a trigger, GameObject and
 * delay.
 */
using UnityEngine;
using Extensions;

public enum EffectCondition
{
    Time,
    OnPreDelay,
    OnPostDelay,
    OnPerform,
    OnHit
}

[System.Serializable]
public class SkillsEffect
{
    public EffectCondition condition;
    public GameObject effect;
    public float delay;
}
