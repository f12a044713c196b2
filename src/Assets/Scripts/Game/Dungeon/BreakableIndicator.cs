/*
 * Switches a breakable object's indicator between a map marker and an on-screen target marker.
 * Awake fetches the sibling InteractiveIndicator, and OnEnable and OnDisable subscribe to and
 * unsubscribe from its events. When a target is set, the room of the target's owner is cached.
 * Each visibility change then shows the target marker while that room is active in the hierarchy.
 * It shows the map marker while the room is inactive, and hides both markers when the indicator is
 * not visible.
 */
using UnityEngine;

public class BreakableIndicator : MonoBehaviour
{

    /// <summary>
    /// Assigned in Awake; OnEnable depends on it, which works because Unity runs Awake before
    /// OnEnable.
    /// </summary>
    InteractiveIndicator indicator;
    /// <summary>
    /// Stays null until OnSetTargetListener runs, and the visibility listener ignores events until
    /// then.
    /// </summary>
    Room room;

    public GameObject mapIndicator;
    public GameObject targetIndicator;

    void Awake()
    {
        indicator = GetComponent<InteractiveIndicator>();
        if (indicator == null)
        {
            Debug.LogError("No indicator found!");
        }

        if (mapIndicator == null)
        {
            Debug.LogError("No map indicator defined");
        }

        if (targetIndicator == null)
        {
            Debug.LogError("No target indicator defined!");
        }
    }

    void OnEnable()
    {
        indicator.OnVisibilityChanged += OnVisibilityChangeListener;
        indicator.OnSetTarget += OnSetTargetListener;
    }

    void OnDisable()
    {
        indicator.OnVisibilityChanged -= OnVisibilityChangeListener;
        indicator.OnSetTarget -= OnSetTargetListener;
    }

    void OnSetTargetListener()
    {
        InteractiveObject obj = indicator.Target.GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object attached to target!");
        }

        // The room comes from the target's owner rather than from this object's position, so the
        // marker follows whatever object was targeted.
        room = obj.Owner.room;
        if (room == null)
        {
            Debug.LogError("Breakable Indicator not in any room!");
        }
    }

    void OnVisibilityChangeListener(bool visible)
    {
        if (room == null) return;
        
        // determines whether or not inactive indicator shows on map
        if (visible)
        {
            // An active room means the target is in the loaded area, so the world marker is used;
            // an inactive room falls back to the map marker.
            if (room.gameObject.activeInHierarchy)
            {
                mapIndicator.SetActive(false);
                targetIndicator.SetActive(true);
            }
            else
            {
                mapIndicator.SetActive(true);
                targetIndicator.SetActive(false);
            }
        }
        else
        {
            mapIndicator.SetActive(false);
            targetIndicator.SetActive(false);
        }
    }
}
