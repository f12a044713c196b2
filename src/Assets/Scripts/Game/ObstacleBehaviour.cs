/*
 * Registers the obstacle's InteractiveObject in the world at its own position during Awake.
 * Callers can then block or unblock the owning cell, and ObstacleBlockedEvent listeners are
 * notified.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ObstacleBehaviour : MonoBehaviour {
    private InteractiveObject obj;

    public System.Action<bool> ObstacleBlockedEvent;

    #region Unity Callbacks

    void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No interactive object found!");
        }
        obj.AddToWorld(transform.position, true);
	}

    #endregion

    public void SetBlocked (bool blocked) {
        // Without an owner cell, nothing changes and no event fires.
        if(obj.Owner != null) {
            obj.Owner.SetBlocked(blocked);
            if(ObstacleBlockedEvent != null) {
                ObstacleBlockedEvent(blocked);
            }
        }
    }
}
