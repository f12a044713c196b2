/*
 * Shakes the main camera for this effect's duration through its CameraMovementDungeon component,
 * and stops the effect instead when there is no actor or no such component.
 */
using UnityEngine;

public class CameraShakeEffect : SkillEffect {
    public float frequency = 0.05f;
    public float magnitude = 1.0f;
    public override void CreateEffect() {
        if (actor == null) {
            Stop();
            return;
        }
        var movement = Camera.main.GetComponent<CameraMovementDungeon>();
        if (movement == null) {
            Stop();
            return;
        }
        movement.Shake(duration, frequency, magnitude);
    }
}
