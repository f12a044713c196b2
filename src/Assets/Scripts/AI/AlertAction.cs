/*
 * Plays a reaction on noticing something: face the target, invoke the callback, spawn the optional
 * effect at the actor, show the thought, then wait duration seconds.
 */
using System.Collections;
using UnityEngine;

public class AlertAction : Action
{
    public GameObject target;
    public GameObject effectPrefab;
    public Thought thought;
    public System.Action callback;
    private CharacterMovement2 movement;

    /// <summary>
    /// Init must run before Perform, since movement is looked up only here.
    /// </summary>
    public override void Init()
    {
        base.Init();
        movement = actor.GetComponent<CharacterMovement2>();
        if (movement == null)
        {
            Debug.LogError("Actor has no movement script!");
        }
    }

    public override IEnumerator Perform()
    {
        if (target != null)
        {
            movement.Orient(target.transform.position);
        }
        if (callback != null) {
            callback.Invoke();
        }

        if (effectPrefab != null)
        {
            MonoBehaviour.Instantiate(effectPrefab, actor.transform.position, effectPrefab.transform.rotation);
        }
        Notifications.ShowThought(thought, actor, 3);
        yield return new WaitForSeconds(duration);
    }
}
