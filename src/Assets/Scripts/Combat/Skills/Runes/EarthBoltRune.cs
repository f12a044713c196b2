/*
 * A single-target rune whose modifiers are a single StunModifier built from stunDuration.
 */
using System.Collections.Generic;

public class EarthBoltRune : SingleTargetRune {
    public float stunDuration = 3.0f;
    protected override IEnumerable<Modifier> GetModifiers() {
        yield return new StunModifier(stunDuration, 1.0f);
    }
}
