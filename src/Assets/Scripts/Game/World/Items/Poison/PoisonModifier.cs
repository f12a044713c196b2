/*
 * Damages a living character at a fixed interval for a set time. Apply raises Poisoned, shows a
 * text and a thought, listens for state changes and starts the damage coroutine. DeInit is reached
 * either at the end of the coroutine or from the listener, and it clears the subscription, the
 * thought flag and the state.
 */
using UnityEngine;
using System.Collections;
using Gameplay.UI;

public class PoisonModifier : Modifier {

    private float rate;
    private float amount;
    private float duration;
    private Coroutine routine;
    private NotificationStop stop;

    public PoisonModifier(float rate, float amount, float duration) {
        this.rate = rate;
        this.amount = amount;
        this.duration = duration;
    }

    public override bool Apply() {


        if (!base.Apply()) {
            return false;
        }

        target.RaiseState(Character.State.Poisoned);
        target.OnCharacterStateChange += OnCharacterStateChangeListener;
        stop = new NotificationStop();
        ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.terms.poisoned.ToUpper()));
        Notifications.ShowThought(Thought.Poisoned, target.gameObject, stop);
        routine = target.StartCoroutine(Poisoned());

        return true;
    }

    IEnumerator Poisoned() {

        float elapsed = 0.0f;

        // Damage lands before each wait, so rate 1 and duration 3 give ticks at elapsed 0, 1 and
        // 2, three in all. The rate must be positive for elapsed to grow.
        while (elapsed < duration) {
            target.TakeDamage(new Damage(amount, DamageType.Poisoned));
            yield return new WaitForSeconds(rate);
            elapsed += rate;
        }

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
        target.RemoveState(Character.State.Poisoned);
        base.DeInit();
    }

    void OnCharacterStateChangeListener(Character.State state) {
        if (this.IsSupported() == false) {

            // The coroutine is stopped first so that it cannot call DeInit a second time.
            if (routine != null) {
                target.StopCoroutine(routine);
            }

            DeInit();
        }
    }
}
