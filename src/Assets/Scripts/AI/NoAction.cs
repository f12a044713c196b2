/*
 * Idles for duration seconds, or ends at once when duration is zero or less.
 */
using System.Collections;
using UnityEngine;

public class NoAction : Action
{
    public override IEnumerator Perform()
    {
        if (duration > 0f) yield return new WaitForSeconds(duration);
    }
}
