/*
 * Keeps one scene-wide marker. Show destroys any previous marker, stores the Target and spawns the
 * prefab picked by IndicatorType at the target's position. Update moves the marker with dynamic
 * targets each frame and destroys it once the target reports inactive. Hide removes the marker
 * only for the target currently shown. Both static calls go through the instance registered in
 * Awake and cleared in OnDestroy, and neither does anything while no instance exists.
 */
using UnityEngine;

public class Indicator : MonoBehaviour
{
    // indicated target can be objects, cell, player or position
    // so we need to support dynamic targets that moves with an object

    private static Indicator instance;

    public GameObject moveIndicatorPrefab;
    public GameObject interactiveObjectIndicatorPrefab;
    public GameObject floorInteractiveObjectIndicatorPrefab;
    public GameObject shopIndicatorPrefab;
    public GameObject exitIndicatorPrefab;

    GameObject indicator; // instance of indicator

    public Target target;

    /// <summary>
    /// Resolves the shown target through asGameObject and returns its UsableObject component, or
    /// null when that gives no object.
    /// </summary>
    private UsableObject UsableObject
    {
        get
        {
            var obj = instance.target.asGameObject();
            if (obj != null)
            {
                return obj.GetComponent<UsableObject>();
            }
            else
            {
                return null;
            }
        }
    }

    void Awake()
    {
        // A second copy logs an error but still takes over the static reference.
        if (instance != null)
        {
            Debug.LogError("Double instaces for marker!");
        }

        instance = this;
    }

    private void OnDestroy()
    {
        // The reference is cleared even when it belonged to another copy.
        if (instance != this)
        {
            Debug.LogError("Trying to destroy wrong instance!");
        }

        instance = null;
    }

    void Update()
    {
        if (!target.active)
        {
            target.Clear();
            Destroy(indicator);
        }
        else
        {
            // Static targets keep their spawn position; only dynamic ones are followed.
            if (target.dynamic)
            {
                indicator.transform.position = target.position;
            }
        }
    }

    /// <summary>
    /// Plain positions and cells both use the Object prefab.
    /// </summary>
    public static void Show(Vector3 target)
    {
        Show(new Target(target), IndicatorType.Object);
    }

    public static void Show(Cell target)
    {
        Show(new Target(target), IndicatorType.Object);
    }

    public static void Show(Target target, IndicatorType type = IndicatorType.Object)
    {
        // Without the move prefab assigned, nothing is shown for any indicator type.
        if (instance == null || instance.moveIndicatorPrefab == null)
        {
            return;
        }

        if (instance.indicator != null)
        {
            Destroy(instance.indicator);
        }

        instance.target = target;

        var prefab = GetIndicatorPrefab(type);
        if (prefab == null)
        {
            Debug.LogError("No prefab for indicator type: " + type);
            return;
        }

        // The marker is spawned unparented, with no rotation, at the target's position at the time
        // of the call.
        instance.indicator = Instantiate(prefab, target.position, Quaternion.identity);
    }

    private static GameObject GetIndicatorPrefab(IndicatorType type)
    {
        switch (type)
        {
            case IndicatorType.Object:
                return instance.interactiveObjectIndicatorPrefab;
            case IndicatorType.Floor:
                return instance.floorInteractiveObjectIndicatorPrefab;
            case IndicatorType.Shop:
                return instance.shopIndicatorPrefab;
            case IndicatorType.Move:
                return instance.moveIndicatorPrefab;
            case IndicatorType.Exit:
                return instance.exitIndicatorPrefab;
        }

        // Enum values not listed here yield null, which Show logs as an error.
        return null;
    }

    public static void Hide(Target target)
    {
        if (instance == null)
        {
            return;
        }

        // Because this compares with ==, hiding a target other than the current one leaves the
        // marker in place.
        if (instance.target == target)
        {
            instance.target.Clear();

            if (instance.indicator != null)
            {
                Destroy(instance.indicator);
            }
        }
    }
}
