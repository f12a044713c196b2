/*
 * Single-target attack whose hit modifiers are one StunModifier built from stunDuration and
 * stunProc.
 */
using System.Collections.Generic;

public class StunAttack : SingleTargetAttack {
    public float stunProc = 1.0f;
    public float stunDuration = 2.0f;
    protected override IEnumerable<Modifier> GetModifiers() {
        yield return new StunModifier(stunDuration, stunProc);
    }
}
