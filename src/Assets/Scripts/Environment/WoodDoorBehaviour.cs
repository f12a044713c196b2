/*
 * Swings a wooden door's geometry when its DoorBehaviour raises open and closing events. Awake
 * stores the geometry's rest rotation and subscribes to both events, and OnDestroy unsubscribes.
 * On opening, the swing direction is chosen from which side a hero stands on, then a coroutine
 * slerps the geometry along openCurve. On closing, closeCurve brings it back to rest, then
 * door.Closed() is called. Each event stops the running coroutine first, so an interrupted swing
 * continues from the door's current rotation.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using DataStore;

[RequireComponent(typeof(DoorBehaviour))]
public class WoodDoorBehaviour : MonoBehaviour
{
    public float duration = 0.5f;
    public Transform doorGeoTr;
    public float openAngle = 110f;
    public AnimationCurve openCurve;
    public AnimationCurve closeCurve;

    private DoorBehaviour door;
    private InteractiveObject obj;
    private Quaternion defaultRotation;
    /// <summary>
    /// The running open or close coroutine, kept so the next event can stop it before starting
    /// another.
    /// </summary>
    private Coroutine _coroutine;

    void Awake()
    {
        door = GetComponent<DoorBehaviour>();
        if (door == null)
        {
            Debug.LogError("No DoorBehaviour script attached!");
        }
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No Interactive script attached!");
        }
        if (doorGeoTr == null)
        {
            Debug.LogError("No door geometry defined!");
        }

        // Captured once; the open target and the closed pose are both built from this rest
        // rotation.
        defaultRotation = doorGeoTr.localRotation;

        door.OnDoorOpen += OnDoorOpenListener;
        door.OnDoorClosing += OnDoorClosingListener;
    }

    void OnDestroy()
    {
        door.OnDoorOpen -= OnDoorOpenListener;
        door.OnDoorClosing -= OnDoorClosingListener;
    }

    void OnDoorClosingListener(InteractiveObject door, bool primary)
    {
        // Play sound
        if (primary)
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.DoorCloseA, transform.position);
        }

        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(Closing());
    }

    void OnDoorOpenListener(InteractiveObject door, bool primary)
    {
        // Change direction?
        Cell start = null;
        Cell end = null;
        // If a hero reserves this door's cell, the swing is measured from this cell toward the
        // neighbouring door; otherwise it is measured from the neighbour toward this cell.
        if (HeroInCell(obj.Owner))
        {
            start = obj.Owner;
            end = Room.TryGetNeighborDoor(start);
        }
        else
        {
            start = Room.TryGetNeighborDoor(obj.Owner);
            end = obj.Owner;

        }
        if (start == null)
        {
            Debug.LogError("Opening cell is null!");
        }
        if (end == null)
        {
            Debug.LogError("Could not locate neighbouring door!");
        }
        // Adding the column and row changes gives the step direction between the two cells: start
        // (3,5) to end (4,5) gives +1, so the angle turns negative. A delta of 0 keeps whatever
        // sign openAngle already had, because the field itself is overwritten.
        var delta = end.Col - start.Col + end.Row - start.Row;
        if (delta < 0)
        {
            openAngle = Mathf.Abs(openAngle);
        }
        else if (delta > 0)
        {
            openAngle = Mathf.Abs(openAngle) * -1;
        }

        // Play sound
        if (primary)
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.DoorOpenA, transform.position);
        }

        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
        _coroutine = StartCoroutine(Opening());
    }

    bool HeroInCell(Cell cell)
    {
        // An empty cell, or one reserved by something that is not a hero Character, counts as no
        // hero.
        if (cell.Reserver == null)
        {
            return false;
        }
        var ch = cell.Reserver.GetComponent<Character>();
        if (ch == null || ch.side != Character.Side.Heroes)
        {
            return false;
        }
        return true;
    }

    IEnumerator Opening()
    {
        var start = doorGeoTr.localRotation;
        // The target is the rest rotation turned openAngle degrees about local up, so the sign
        // chosen earlier decides which side the door swings to.
        var end = (defaultRotation * Quaternion.AngleAxis(openAngle, Vector3.up));
        float elapsed = 0f;
        while (true) {
            // The loop ends only when the curve returns 1 or more, so openCurve must reach 1 for
            // inputs at or past 1; the final assignment then snaps exactly to end.
            float t = openCurve.Evaluate(elapsed / duration);
            doorGeoTr.localRotation = Quaternion.Slerp(start, end, t);
            if (t >= 1) {
                break;
            }
            yield return null;
            elapsed += Time.deltaTime ;
        }
        doorGeoTr.localRotation = end;
    }

    IEnumerator Closing()
    {
        var start = defaultRotation;
        // Slerps from rest toward the rotation the door has now, so a half-open door closes from
        // its current pose rather than from full open.
        var end = doorGeoTr.localRotation;
        float elapsed = 0f;
        while (true) {
            // The input counts down from 1 at the start to 0 at duration and below 0 after that;
            // the loop stops once the curve gives 0 or less.
            float t = closeCurve.Evaluate((duration - elapsed) / duration);
            doorGeoTr.localRotation = Quaternion.Slerp(start, end, t);
            if (t <= 0) {
                break;
            }
            yield return null;
            elapsed += Time.deltaTime ;
        }
        doorGeoTr.localRotation = start;
        // Waits one frame after snapping shut before reporting the door as closed to
        // DoorBehaviour.
        yield return null;
        door.Closed();
    }
}
