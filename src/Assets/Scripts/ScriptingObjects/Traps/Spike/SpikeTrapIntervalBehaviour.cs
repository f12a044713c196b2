/*
 * Springs the trap on a timer from the moment it is enabled: wait preDelay, spring, wait interval,
 * and repeat.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof (SpikeTrapBehaviour))]
public class SpikeTrapIntervalBehaviour : MonoBehaviour
{
    #region Fields

    public float preDelay;
    public float interval = 5;

    private SpikeTrapBehaviour spike;

    #endregion

    #region Unity

    private void Awake()
    {
        spike = GetComponent<SpikeTrapBehaviour>();
        if (spike == null)
        {
            Debug.LogError("No SpikeTrapBehaviour found!");
        }
    }

    private void OnEnable()
    {
        // A new loop starts on each enable; deactivating the GameObject stops the running one.
        StartCoroutine(IntervalTrap());
    }

    #endregion

    private IEnumerator IntervalTrap()
    {
        if (spike == null)
        {
            yield break;
        }

        while (true)
        {
            // A zero or negative value skips this wait.
            if (preDelay > 0)
            {
                yield return new WaitForSeconds(preDelay);   
            }

            // The call is ignored if the last sequence is still running; with the defaults, a 5 s
            // interval outlasts a 0.25 s + 1 s sequence.
            spike.Spring();
            
            if (interval > 0)
            {
                yield return new WaitForSeconds(interval);                
            }
        }
    }

}
