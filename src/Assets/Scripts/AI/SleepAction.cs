/*
 * Shows the thought over the actor, passing stop along, then waits duration seconds.
 */
using System.Collections;
using UnityEngine;

public class SleepAction : Action
{
    public Thought thought;
    public NotificationStop stop = null;
    public override IEnumerator Perform()
    {
        Notifications.ShowThought(thought, actor, stop);
        yield return new WaitForSeconds(duration);
    }
}
