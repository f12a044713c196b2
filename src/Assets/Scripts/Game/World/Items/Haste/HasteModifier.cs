/*
 * Temporarily raises a character's speed. Apply first checks base support, then adds a speed
 * effect, raises the Haste state, shows a thought and combat text, subscribes to state changes and
 * starts a timer coroutine on the target. DeInit undoes all of this. It runs either when the timer
 * ends after duration seconds, or when a state change puts the target in a state other than Slow
 * or Haste; in that case the timer is stopped first.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class HasteModifier : Modifier {
  
    private float duration;
    private float haste;
    private Effect effect;
    private Coroutine routine;
    private NotificationStop stop;


    public HasteModifier(float duration, float haste) {
      
        this.duration = duration;
        this.haste = haste;
    }

    public override bool Apply() {

        if (!base.Apply()) {
            return false;
        }


        float speed = target.GetSpeed();
        // The effect carries the whole product, floored; for example, speed 10 and haste 1.5 give
        // 15.
        int boostedSpeed = Mathf.FloorToInt(speed * haste);

        AttributeModifier speedIncrease = new AttributeModifier();
        speedIncrease.type = Attributes.Type.Speed;
        speedIncrease.value = boostedSpeed;

        effect = new Effect();
        effect.Add(speedIncrease);

        target.RaiseState(Character.State.Haste);
        target.AddEffect(effect);
        stop = new NotificationStop();
        Notifications.ShowThought(Thought.Haste, target.gameObject, stop);
        ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, string.Format("{0}!", I2.Loc.ScriptLocalization.terms.haste.ToUpper()));
        target.OnCharacterStateChange += OnCharacterStateChangeListener;
        routine = target.StartCoroutine(RemoveEffect());

        return true;
    }

    IEnumerator RemoveEffect() {
        yield return new WaitForSeconds(duration);
        DeInit();
    }

    public override Character.State GetSupportedStates() {
        return Character.State.Slow | Character.State.Haste;
    }

    public override void DeInit() {

        target.OnCharacterStateChange -= OnCharacterStateChangeListener;

        if (stop != null) {
            // Flags the thought shown in Apply to end.
            stop.stop = true;
        }


        target.RemoveState(Character.State.Haste);
        target.RemoveEffect(effect);
        
        base.DeInit();
    }

    void OnCharacterStateChangeListener(Character.State state) {
        if (this.IsSupported() == false) {

            // Stopping the timer keeps it from calling DeInit a second time after this early
            // removal.
            if (routine != null) {
                target.StopCoroutine(routine);
            }

            DeInit();
        }
    }
}
