/*
 * Animates an InteractiveObject along an arc from where it is to a target, then restores its
 * rotation and scale, snaps it to the end point and runs a callback. Each public method picks a
 * ThrowVariables curve set and starts one of two coroutines: one flies to a fixed point, the other
 * to a Transform whose position is read again every frame. Duration and peak height come from
 * curves evaluated at the squared start-to-target distance. The per-frame progress t drives arc
 * height, spin around the camera's forward axis and scale.
 */
using System;
using System.Collections;
using Extensions;
using UnityEngine;

[Serializable]
public class ThrowVariables
{
    /// <summary>
    /// Extra scale at progress t, added on top of the starting scale: 0 keeps it, 1 doubles it.
    /// </summary>
    public AnimationCurve scaleCurve = AnimationCurve.Linear(1, 1, 1, 1);
    /// <summary>
    /// Maps progress t to the fraction of peak height reached.
    /// </summary>
    public AnimationCurve tY = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Spin in full turns at progress t; 1 means 360 degrees.
    /// </summary>
    public AnimationCurve rZ = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Peak arc height as a function of squared distance.
    /// </summary>
    public AnimationCurve heightToDistCurve = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Flight time in seconds as a function of squared distance; with a linear 0-to-1 curve,
    /// targets 0.5 units apart give 0.25 squared and fly for 0.25 s.
    /// </summary>
    public AnimationCurve durationToDistCurve = AnimationCurve.Linear(0, 0, 1, 1);

}

public class ThrowBehaviour : MonoBehaviour
{
    #region Fields

    public ThrowVariables fromGeneric;
    public ThrowVariables fromChest;
    public ThrowVariables toInventory;
    public ThrowVariables toGold;
    public ThrowVariables toRope;
    
    /// <summary>
    /// Added to the target's height and to every frame's height, so the object lands and flies this
    /// far above the base level.
    /// </summary>
    private float throwHeightOffset = 0.3f;
    public float throwGoldDestroyDelay = 1.0f;

    #endregion

    #region Logic

    public void ThrowToGround(InteractiveObject obj, Vector3 target, float delay, Action<InteractiveObject> callback)
    {
        StartCoroutine(Throw(obj, obj.transform.position, target, delay, fromGeneric, callback));
    }

    public void ThrowFromChest(InteractiveObject obj, Vector3 target, float delay, Action<InteractiveObject> callback)
    {
        StartCoroutine(Throw(obj, obj.transform.position, target, delay, fromChest, callback));
    }

    public void ThrowToConsubar(InteractiveObject obj, Action<InteractiveObject> callback)
    {
        // Uses the Transform overload with the active player as target, so the end point follows
        // the player as it moves.
        StartCoroutine(Throw(obj, obj.transform.position, Dungeon.active.Player.transform, 0, toInventory, callback));
    }

    private IEnumerator Throw(InteractiveObject obj, Vector3 startPos, Vector3 target, float delay, ThrowVariables variables, Action<InteractiveObject> callback = null)
    {
        // If obj is destroyed during the delay, Unity's null check catches it; the error is logged
        // and the callback is never run.
        yield return new WaitForSeconds(delay);

        if (obj == null)
        {
            Debug.LogError("InteractiveObject is null.");
            yield break;
        }

        // correct target pos
        target.y += throwHeightOffset;

        Transform tr = obj.transform;

        // The target was already raised by throwHeightOffset, so that vertical part counts too;
        // the length is squared, so doubling the distance quadruples the curve input.
        float distance = (target - startPos).sqrMagnitude;
        float duration = variables.durationToDistCurve.Evaluate(distance);

        float rotZ = 0;
        Vector3 startScale = obj.worldScale;
        Quaternion targetRot = Quaternion.Euler(obj.worldRotation);

        float elapsed = 0;
        while (true)
        {
            // elapsed grows only after each yield, so the first frame draws t = 0 and the loop
            // ends on the first frame where t passes 1.
            float t = elapsed / duration;

            // move on xz plane
            if (t > 1)
            {
                break;
            }
            Vector3 p = Vector3.Lerp(startPos, target, t);

            // calculate height of movement
            float th = variables.tY.Evaluate(t);
            // Mathf.Lerp clamps th to 0..1, so tY values outside that range never go below the
            // base or above the peak.
            float height = Mathf.Lerp(0, 1, th);
            // The y from the lerp is replaced: height is the arc fraction times the peak plus the
            // offset, independent of the start and target heights.
            p.y = height * variables.heightToDistCurve.Evaluate(distance);
            p.y += throwHeightOffset;

            // set position
            tr.position = p;

            // rotation around camera forward vector
            rotZ = variables.rZ.Evaluate(t) * 360;
            // The spin is applied about the camera's forward axis on top of the object's stored
            // world rotation, so it turns in the screen plane.
            tr.rotation = Quaternion.AngleAxis(rotZ, Camera.main.transform.forward) * targetRot;

            float ts = variables.scaleCurve.Evaluate(t);
            // Scale becomes startScale * (1 + ts); for example ts = 0.5 gives 1.5 times the
            // starting scale.
            tr.localScale = startScale + startScale * ts;

            yield return null;
            elapsed += Time.deltaTime;
        }

        // The last frame drawn stops at t ≤ 1, so rotation, scale and position are set to their
        // end values here.
        tr.rotation = targetRot;

        tr.localScale = startScale;

        tr.position = target;

        if (callback != null)
        {
            // Runs only after a completed flight.
            callback(obj);
        }
    }

    /// <summary>
    /// Same flight as the Vector3 version, except the target is read every frame; distance and
    /// duration are fixed from the target's position at the start.
    /// </summary>
    private IEnumerator Throw(InteractiveObject obj, Vector3 startPos, Transform target, float delay, ThrowVariables variables, Action<InteractiveObject> callback = null)
    {
        yield return new WaitForSeconds(delay);

        if (obj == null)
        {
            Debug.LogError("InteractiveObject is null.");
            yield break;
        }

        Transform tr = obj.transform;

        float distance = (target.position - startPos).sqrMagnitude;
        float duration = variables.durationToDistCurve.Evaluate(distance);

        float rotZ = 0;
        Vector3 startScale = obj.worldScale;
        Quaternion targetRot = Quaternion.Euler(obj.worldRotation);

        float elapsed = 0;
        while (true)
        {
            float t = elapsed / duration;

            // move on xz plane
            if (t > 1)
            {
                break;
            }
            Vector3 p = Vector3.Lerp(startPos, target.position, t);

            // calculate height of movement
            float th = variables.tY.Evaluate(t);
            float height = Mathf.Lerp(0, 1, th);
            p.y = height * variables.heightToDistCurve.Evaluate(distance);
            p.y += throwHeightOffset;

            // set position
            tr.position = p;

            // rotation around camera forward vector
            rotZ = variables.rZ.Evaluate(t) * 360;
            tr.rotation = Quaternion.AngleAxis(rotZ, Camera.main.transform.forward) * targetRot;

            float ts = variables.scaleCurve.Evaluate(t);
            tr.localScale = startScale + startScale * ts;

            yield return null;
            elapsed += Time.deltaTime;
        }

        tr.rotation = targetRot;

        tr.localScale = startScale;

        // The target Transform itself was not raised, so the offset is added here to the final
        // position.
        Vector3 position = target.position;
        position.y += throwHeightOffset;
        tr.position = position;
        
        if (callback != null)
        {
            callback(obj);
        }
    }

    #endregion
}
