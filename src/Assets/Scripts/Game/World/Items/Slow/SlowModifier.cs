/*
 * Slows a living character for a set time by subtracting a share of its current speed. Apply
 * builds a Speed effect from the reduction, raises Slow, shows a thought and a text, subscribes to
 * state changes and starts a timer. DeInit removes the effect, the state, the thought flag and the
 * subscription.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using Gameplay.UI;

public class SlowModifier : Modifier {
  
    private float duration;
    private float reduction;
    private Effect effect;
    private Coroutine routine;
    private NotificationStop stop;


    public SlowModifier(float duration, float reduction, bool clamp = true) {

        this.duration = duration;

        // Clamping caps the reduction at 1, so the decrease never exceeds the speed read in Apply.
        // Only the upper end is limited.
        if (clamp) {
            this.reduction = Mathf.Min(1.0f, reduction);
        }
        else {
            this.reduction = reduction;
        }
    }

    public override bool Apply() {

        if (!base.Apply()) {
            return false;
        }


        float speed = target.GetSpeed();
        // Speed is read once, so later speed changes do not alter the decrease. FloorToInt rounds
        // a negative away from zero: speed 7 and reduction 0.5 give -3.5, then -4.
        int reducedSpeed = Mathf.FloorToInt(speed * reduction * -1f);

        AttributeModifier speedDecrease = new AttributeModifier();
        speedDecrease.type = Attributes.Type.Speed;
        speedDecrease.value = reducedSpeed;

        effect = new Effect();
        effect.Add(speedDecrease);

        target.RaiseState(Character.State.Slow);
        target.AddEffect(effect);
        stop = new NotificationStop();
        Notifications.ShowThought(Thought.Slow, target.gameObject, stop);
        ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.terms.slowed.ToUpper()));
        target.OnCharacterStateChange += OnCharacterStateChangeListener;
        routine = target.StartCoroutine(RemoveEffect(effect));

        return true;
    }

    IEnumerator RemoveEffect(Effect effect) {
        yield return new WaitForSeconds(duration);
        DeInit();
    }

    public override Character.State GetSupportedStates() {
        return Character.State.Alive;
    }

    public override void DeInit() {

        target.OnCharacterStateChange -= OnCharacterStateChangeListener;

        if (stop != null) {
            stop.stop = true;
        }
        

        target.RemoveState(Character.State.Slow);
        target.RemoveEffect(effect);

        base.DeInit();
    }

    void OnCharacterStateChangeListener(Character.State state) {
        if (this.IsSupported() == false) {

            // Stops the timer first so that it cannot call DeInit after this call does.
            if (routine != null) {
                target.StopCoroutine(routine);
            }

            DeInit();
        }
    }
}
