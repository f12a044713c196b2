/*
 * Drives an arrow beside a door's interaction indicator that points toward the paired door found
 * through Room.TryGetNeighborDoor. Start looks up both door objects, offsets the indicator and the
 * arrow along the line between them, and sets the arrow's first state. The arrow is shown only
 * while this door's room is explored and the paired room is not, and both a polling coroutine and
 * the indicator's visibility event recompute that rule. Using the indicator sends the user's
 * character to the door while it is closed.
 */
using System.Collections;
using UnityEngine;

public class DoorIndicator : MonoBehaviour
{
    InteractiveIndicator indicator;
    InteractiveObject doorObject;
    InteractiveObject otherDoorObject;
    DoorBehaviour door;

    [SerializeField]
    GameObject arrow;

    /// <summary>
    /// Seconds between checks in IndicatorCheck, and also the delay before the first check.
    /// </summary>
    float checkInterval = 0.5f;

    public void HideArrow()
    {
        arrow.SetActive(false);
    }

    void Awake()
    {
        indicator = GetComponent<InteractiveIndicator>();

        if (indicator == null)
        {
            Debug.LogError("No InteractiveIndicator found!");
        }

        arrow.SetActive(false);
    }

    void Start()
    {
        // Target is the door this indicator belongs to, and its Owner cell is the one passed to
        // Room.TryGetNeighborDoor.
        doorObject = indicator.Target.GetComponent<InteractiveObject>();
        door = doorObject.GetComponent<DoorBehaviour>();
        Cell cell = Room.TryGetNeighborDoor(doorObject.Owner);
        otherDoorObject = cell.gameObject.GetComponent<InteractiveObject>();

        if (doorObject != null && otherDoorObject != null)
        {
            // This is a unit vector from this door toward the paired one. The indicator moves half
            // a unit toward it, the arrow half a unit away, and the arrow is then turned to face
            // along it with an added 90-degree yaw.
            Vector3 dir = (otherDoorObject.transform.position - doorObject.transform.position).normalized;
            indicator.offset = 0.5f * dir;
            arrow.transform.position -= 0.5f * dir;
            arrow.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(Vector3.up * 90);

            bool visibility = doorObject != null && doorObject.Owner.room.explored &&
              (otherDoorObject != null && !otherDoorObject.Owner.room.explored);
            // While the door object itself is active in the hierarchy the arrow stays hidden;
            // otherwise the explored rule decides.
            arrow.SetActive(doorObject.gameObject.activeInHierarchy == true ? false : visibility);
        }
    }

    void OnEnable()
    {
        indicator.OnUse += OnUseListener;
        indicator.OnVisibilityChanged += OnVisibilityChangedListener;
        // Polling begins one interval after enabling.
        StartCoroutine(IndicatorCheck(checkInterval));
    }

    void OnDisable()
    {
        indicator.OnUse -= OnUseListener;
        indicator.OnVisibilityChanged -= OnVisibilityChangedListener;
    }

    IEnumerator IndicatorCheck(float interval)
    {
        yield return new WaitForSeconds(interval);

        while (true)
        {
            // Only a hidden arrow is rechecked, so an arrow that is already showing is left alone.
            if (arrow != null && !arrow.activeInHierarchy)
            {
                bool visibility = doorObject != null && doorObject.Owner.room.explored &&
                  (otherDoorObject != null && !otherDoorObject.Owner.room.explored);

                // The arrow is re-shown only when both rooms are Hidden and the explored rule
                // holds, as when this door's room has been explored and the paired room has not.
                if (doorObject != null && otherDoorObject != null &&
                    doorObject.Owner.room.visibility == Room.Visibility.Hidden &&
                    otherDoorObject.Owner.room.visibility == Room.Visibility.Hidden)
                {
                    if (visibility)
                    {
                        OnVisibilityChangedListener(true);
                    }
                }
            }

            yield return new WaitForSeconds(interval);
        }
    }

    void OnVisibilityChangedListener(bool visible)
    {
        bool visibility = doorObject != null && doorObject.Owner.room.explored &&
          (otherDoorObject != null && !otherDoorObject.Owner.room.explored);

        arrow.SetActive(visible == false ? false : visibility);

        // When hiding, if the paired door object is inactive, that door's own DoorIndicator arrow
        // is hidden too, found through the dungeon's indicator lookup.
        if (otherDoorObject != null && !otherDoorObject.gameObject.activeInHierarchy && !visible)
        {
            InteractiveIndicator ind = Dungeon.active.GetIndicator(otherDoorObject);
            DoorIndicator doorInd = ind.GetComponent<DoorIndicator>();
            doorInd.HideArrow();
        }
    }

    bool OnUseListener(GameObject user)
    {
        // An open door yields false; for a closed door the result is whatever SetTarget returns
        // after aiming the character at the door's cell.
        if (door.open)
        {
            return false;
        }
        else
        {
            var chr = user.GetComponent<CharacterBehaviour>();
            return chr.SetTarget(new Target(doorObject.Owner));
        }
    }
}
