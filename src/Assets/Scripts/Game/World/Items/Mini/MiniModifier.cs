/*
 * Shrinks a character using the scale base and, while it is small, makes every immunity check
 * succeed. Apply spawns an optional effect, hooks the immunity check, raises the Mini state and
 * starts the scale sequence. DeInit unhooks the check, clears the state and restores the scale.
 */
using UnityEngine;

public class MiniModifier : ScaleModifier {

    public GameObject effectPrefab;


    public MiniModifier(GameObject effectPrefab, float duration, float scale, float targetCurveDuration, float restoreCurveDuration, AnimationCurve targetCurve, AnimationCurve restoreCurve, AudioParameters audio)
        : base(duration, scale, targetCurveDuration, restoreCurveDuration, targetCurve, restoreCurve, audio) {
        this.effectPrefab = effectPrefab;
    }

    public override bool Apply() {

        if (!base.Apply()) {
            return false;
        }

        if (effectPrefab != null) {
            GameObject effect = MonoBehaviour.Instantiate(effectPrefab, target.transform.position, Quaternion.identity);
            effect.transform.parent = target.transform;
        }

        target.OnImmunityCheck += OnImmunityCheckListener;
        target.RaiseState(Character.State.Mini);
        target.StartCoroutine(ApplyModifier());

        return true;
    }
    
    public override void DeInit() {

        target.OnImmunityCheck -= OnImmunityCheckListener;
        target.RemoveState(Character.State.Mini);
        // Sets the scale recorded in Apply directly, whatever the restore animation left.
        target.transform.localScale = origScale;
        base.DeInit();
    }

    /// <summary>
    /// Reports the miss on the target and returns true, so the check counts as immune.
    /// </summary>
    private bool OnImmunityCheckListener() {
        target.MissedDamage();
        return true;
    }

    public override Character.State GetSupportedStates() {
        return Character.State.NonBlocking;
    }

}
