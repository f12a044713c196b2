/*
 * Enlarges a character using the scale base and grants a critical chance bonus while it lasts.
 * Apply adds the bonus, spawns an optional visual, raises Uber, subscribes to state changes and
 * starts the scale sequence. DeInit reverses these steps and sets the recorded scale back.
 */
using UnityEngine;

public class UberModifier : ScaleModifier {

    public GameObject effectPrefab;
    private Effect effect;
    private Coroutine routine;

    public UberModifier(GameObject effectPrefab, float duration, float scale, float targetCurveDuration, float restoreCurveDuration, AnimationCurve targetCurve, AnimationCurve restoreCurve, AudioParameters audio)
        : base(duration, scale, targetCurveDuration, restoreCurveDuration, targetCurve, restoreCurve, audio) {

        this.effectPrefab = effectPrefab;
    }

    public override bool Apply() {
        

        if (!base.Apply()) {
            return false;
        }

        AttributeModifier criticalUp = new AttributeModifier();
        criticalUp.type = Attributes.Type.CriticalChance;
        // Adds 100 to CriticalChance through an Effect kept in a field for DeInit.
        criticalUp.value = 100;

        effect = new Effect();
        effect.Add(criticalUp);

        target.AddEffect(effect);
        

        if (effectPrefab != null) {
            GameObject effect = MonoBehaviour.Instantiate(effectPrefab, target.transform.position, Quaternion.identity);
            effect.transform.parent = target.transform;
        }

        target.RaiseState(Character.State.Uber);
        // Subscribing after RaiseState keeps the Uber raise made here from reaching the listener.
        target.OnCharacterStateChange += OnCharacterStateChangeListener;
        routine = target.StartCoroutine(ApplyModifier());

        return true;
    }

    public override void DeInit() {

        target.OnCharacterStateChange -= OnCharacterStateChangeListener;
        target.RemoveState(Character.State.Uber);
        target.transform.localScale = origScale;
        target.RemoveEffect(effect);
        base.DeInit();
    }

    public override Character.State GetSupportedStates() {
        return Character.State.NonBlocking;
    }

    void OnCharacterStateChangeListener(Character.State state) {
        // Unlike the other modifiers, this tests the reported state itself. Any change that is not
        // Uber stops the sequence and ends the modifier.
        if (state != Character.State.Uber) {
            
            if (routine != null) {
                target.StopCoroutine(routine);
            }

            DeInit();
        }
    }

}
