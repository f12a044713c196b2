using System.Collections;

using UnityEngine;

/// <summary>
/// Blinded modifier.
/// </summary>
public class BlindedModifier : Modifier
{
    /// <summary>
    /// Duration of the effect.
    /// </summary>
    public float duration;

    /// <summary>
    /// Kept so a state change can cancel the timer before it calls DeInit a second time.
    /// </summary>
    private Coroutine routine;
    private NotificationStop stop;

    /// <summary>
    /// Initializes a new instance of the <see cref="BlindedModifier"/> class.
    /// </summary>
    public BlindedModifier(float duration)
    {
        this.duration = duration;
    }

    /// <summary>
    /// Applies the modifier.
    /// </summary>
    public override bool Apply()
    {
        if (base.Apply() == false)
        {
            return false;
        }

        target.RaiseState(Character.State.Blinded);
        target.OnCharacterStateChange += OnCharacterStateChangeListener;
        stop = new NotificationStop();
        ScrollingCombatText.Show(target.transform.position, CombatMessageType.Message, $"{I2.Loc.ScriptLocalization.terms.blinded.ToUpper()}!");
        Notifications.ShowThought(Thought.Blinded, target.gameObject, stop);
        // The timer runs on the target's coroutine host and ends the effect when the duration
        // expires.
        routine = target.StartCoroutine(Blinded());
        return true;
    }
        
    /// <summary>
    /// Blinded effect coroutine.
    /// </summary>
    private IEnumerator Blinded()
    {
        yield return new WaitForSeconds(duration);
        DeInit();
    }

    /// <summary>
    /// De-initialize the object.
    /// </summary>
    public override void DeInit()
    {
        // Reached either from the timer or from the state listener. It unsubscribes, ends the
        // thought notification and lowers the Blinded state.
        target.OnCharacterStateChange -= OnCharacterStateChangeListener;
        if (stop != null)
        {
            stop.stop = true;
        }
        target.RemoveState(Character.State.Blinded);

        base.DeInit();
    }

    /// <summary>
    /// Getter returning supported object states. Modifier will be applied only if target is in one of the supported states, and DeInitialized when target object leaves those states.
    /// </summary>
    public override Character.State GetSupportedStates()
    {
        return Character.State.Alive;
    }

    private void OnCharacterStateChangeListener(Character.State state)
    {
        // Leaving Alive ends blindness early, and stopping the timer keeps DeInit from running
        // again later.
        if(!IsSupported())
        {
            if (routine != null)
            {
                target.StopCoroutine(routine);
            }
            DeInit();
        }
    }
}
