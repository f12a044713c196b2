/*
 * Fires the frog on the same GameObject on a timer: each Update does nothing while the frog is
 * firing or before nextFireTime, otherwise it fires and schedules the next shot.
 */
using UnityEngine;

public class WallFrogIntervalBehaviour : MonoBehaviour
{
    public float delay;

    private WallFrogBehaviour frog;
    private float nextFireTime;

    void Awake()
    {
        frog = GetComponent<WallFrogBehaviour>();
        if (frog == null)
        {
            Debug.LogError("No WallFrogBehaviour found!");
        }
    }

    void Update()
    {
        if (frog.Firing || Time.time < nextFireTime)
        {
            return;
        }
        frog.Fire();
        // The frog's three delays plus this extra delay, e.g. 0.5 + 0.2 + 0.3 + 1 = 2 seconds
        // after this Fire.
        nextFireTime = Time.time + frog.preDelay + frog.bulletDelay + frog.bulletInterval + delay;
    }
}
