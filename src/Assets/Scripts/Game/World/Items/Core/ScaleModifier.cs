/*
 * Shared base for modifiers that resize a character for a while. Apply records the current scale,
 * plays a sound at the character and computes the target scale. Subclasses then start
 * ApplyModifier, which animates to the target, holds, animates back and calls DeInit.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

public abstract class ScaleModifier : Modifier {
   
    protected Vector3 origScale;
    protected Vector3 targetScale;

    protected AnimationCurve targetCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    protected AnimationCurve restoreCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    protected float targetCurveDuration;
    protected float restoreCurveDuration;
    protected float scale;
    protected float duration;
    protected AudioParameters audio;

    public ScaleModifier(float duration, float scale, float targetCurveDuration, float restoreCurveDuration, AnimationCurve targetCurve, AnimationCurve restoreCurve, AudioParameters audio) {

        this.duration = duration;
        this.scale = scale;
        this.targetCurveDuration = targetCurveDuration;
        this.restoreCurveDuration = restoreCurveDuration;
        this.targetCurve = targetCurve;
        this.restoreCurve = restoreCurve;
        this.audio = audio;
    }

    public override bool Apply() {
        if (!base.Apply()) {
            return false;
        }

        Transform transform = target.transform;
        origScale = transform.localScale;

        MasterAudio.PlaySound3DAtVector3(audio, transform.position);

        // Scaling is uniform by one factor: scale 0.5 turns a localScale of (2,2,2) into (1,1,1).
        targetScale = new Vector3(transform.localScale.x * scale, transform.localScale.y * scale, transform.localScale.z * scale);

        return true;
    }

    /// <summary>
    /// Needs Apply to have run first, since both ends of the scaling come from it. The total time
    /// is targetCurveDuration plus duration plus restoreCurveDuration.
    /// </summary>
    protected IEnumerator ApplyModifier() {

        yield return target.StartCoroutine(Utils.ScaleToTransform(target.transform, targetCurve, origScale, targetScale, targetCurveDuration));

        yield return new WaitForSeconds(duration);

        yield return target.StartCoroutine(Utils.ScaleToTransform(target.transform, restoreCurve, targetScale, origScale, restoreCurveDuration));

        DeInit();
    }


}
