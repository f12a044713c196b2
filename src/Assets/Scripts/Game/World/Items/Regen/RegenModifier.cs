/*
 * Restores health or mana to a living character at a fixed interval for a set time, with the same
 * lifecycle as poison. Apply raises Regen, shows a message and thought for the chosen type,
 * subscribes to state changes and starts the tick coroutine. DeInit undoes the subscription, the
 * thought flag and the state.
 */
using UnityEngine;
using System.Collections;
using Gameplay.UI;

public class RegenModifier : Modifier {

    private float rate;
    private float amount;
    private float duration;
    private Coroutine routine;
    private RegenType type;
    private NotificationStop stop;

    public RegenModifier(float rate, float amount, float duration, RegenType type) {
        this.rate = rate;
        this.amount = amount;
        this.duration = duration;
        this.type = type;
    }

    public override bool Apply() {


        if (!base.Apply()) {
            return false;
        }

        target.RaiseState(Character.State.Regen);
        target.OnCharacterStateChange += OnCharacterStateChangeListener;

        // A type other than Health or Mana gets neither a message nor a thought, and its ticks
        // restore nothing.
        stop = new NotificationStop();
        if (type == RegenType.Mana) {
            ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.phrases.regenerating_mana));
            Notifications.ShowThought(Thought.ManaRegen, target.gameObject, stop);
            
        }
        else if (type == RegenType.Health) {
            ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.phrases.regenerating_health));
            Notifications.ShowThought(Thought.HealthRegen, target.gameObject, stop);
        }

        // The handle is kept so that the state listener can stop it.
        routine = target.StartCoroutine(Regen());

        return true;
    }

    IEnumerator Regen() {

        float elapsed = 0.0f;

        // Rate 0.5, amount 10 and duration 2 give ticks at elapsed 0, 0.5, 1 and 1.5, restoring 40
        // in total.
        while (elapsed < duration) {

            if (type == RegenType.Health) {
                target.Heal(amount);
            }
            else if (type == RegenType.Mana) {
                target.ReplenishMana(amount);
            }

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

        // Flags the NotificationStop that was passed with the thought in Apply.
        if (stop != null) {
            stop.stop = true;
        }

        target.RemoveState(Character.State.Regen);
        
        base.DeInit();
    }

    void OnCharacterStateChangeListener(Character.State state) {
        if (this.IsSupported() == false) {

            // Stopping the ticks first keeps the coroutine from calling DeInit again later.
            if (routine != null) {
                target.StopCoroutine(routine);
            }

            DeInit();
        }
    }
}
