/*
 * Floats a pickable indicator above a UsableObject and tests rays against its mesh shape.
 * SetTarget picks the followed object and works out the indicator height from its centre of
 * gravity or an IIndicatorOffset component. Each frame, UpdatePosition moves the indicator to a
 * ratcheted height with a small random wobble and a shift based on camera distance. Hit only
 * counts while the state is Default, which SetEnabled sets, and checks the ray against a collider
 * built from the mesh and shared by every indicator that uses the same shared mesh.
 */
using UnityEngine;
using System.Collections.Generic;

public class InteractiveIndicator : MonoBehaviour
{
    enum State
    {
        Inactive,
        Default
    }

    State state;
    Transform transform;
    Camera camera;
    UsableObject obj;

    Transform target;
    public bool overrideCOG;

    /// <summary>
    /// Keyed by shared mesh, so indicators built on one mesh build one collider between them and
    /// reuse it.
    /// </summary>
    static Dictionary<Mesh, ConvexPolygonCollider> _colliderCache;
    ConvexPolygonCollider collider;

    public GameObject indicator;

    public float height = 0.15f; // 0.15 used because the indicators are 0.15 above the origin
    public float amplitude = 0.075f;
    public float speed = 2.0f;

    /// <summary>
    /// Starting at float.MinValue lets the first UpdatePosition take the target height outright;
    /// after that the height can only rise.
    /// </summary>
    float heightOffset = float.MinValue;

    /// <summary>
    /// Frequency offsets in [-0.5, 0.5] that are added to speed, so with speed 2 each wobble term
    /// runs at 1.5 to 2.5 rad/s and indicators drift out of step.
    /// </summary>
    float rSign1 = PseudoRandom._instance.NextFloat(-.5f, .5f);
    float rSign2 = PseudoRandom._instance.NextFloat(-.5f, .5f);
    float rSign3 = PseudoRandom._instance.NextFloat(-.5f, .5f);
    float rSign4 = PseudoRandom._instance.NextFloat(-.5f, .5f);

    /// <summary>
    /// Weights and phases in the range of NextFloat(); r1 and r4 split each wobble axis between two
    /// sines.
    /// </summary>
    float r1 = PseudoRandom._instance.NextFloat();
    float r2 = PseudoRandom._instance.NextFloat();
    float r3 = PseudoRandom._instance.NextFloat();
    float r4 = PseudoRandom._instance.NextFloat();
    float r5 = PseudoRandom._instance.NextFloat();
    float r6 = PseudoRandom._instance.NextFloat();

    public UsableObject Target
    {
        get { return obj; }
    }
    public Vector3 offset { get; set; }

    public event System.Func<GameObject, bool> OnUse;
    public event System.Action<bool> OnVisibilityChanged;
    public event System.Action OnSetTarget;

    public bool IsEnabled
    {
        get
        {
            return state == State.Default;
        }
    }

    public bool IsActive { get; private set; }

    void Awake()
    {
        transform = base.transform;
        camera = Camera.main;

        if (indicator != null)
        {
            indicator.SetActive(false);
        }
    }

    void Start()
    {
        // Set once here, the rotation makes local +z point back against the camera's view
        // direction, and UpdatePosition depends on that.
        transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);

        if (_colliderCache == null)
        {
            _colliderCache = new Dictionary<Mesh, ConvexPolygonCollider>();
        }

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            Debug.LogError("Could not find mesh filter");
        }

        // If no mesh filter was found, the error above is logged and this line still reads
        // meshFilter.sharedMesh.
        if (!_colliderCache.TryGetValue(meshFilter.sharedMesh, out collider))
        {
            collider = new ConvexPolygonCollider();
            collider.FromMesh(meshFilter.sharedMesh);

            _colliderCache.Add(meshFilter.sharedMesh, collider);
        }

        // Positions the indicator at once when SetTarget ran before Start, so it is not drawn at
        // its spawn point for a frame.
        if (target != null)
        {
            UpdatePosition();
        }
    }

    void Update()
    {
        if (target != null)
        {
            UpdatePosition();
        }
    }

    void UpdatePosition()
    {
        Vector3 targetPosition = target.position + offset;
        // This ratchets the height: the first call with y 1.2 and local y 1.0 gives 1.0; a later
        // call whose smaller value is 0.8 keeps 1.0.
        heightOffset = Mathf.Max(heightOffset, Mathf.Min(targetPosition.y, target.localPosition.y));
        targetPosition.y = heightOffset;

        float t = Time.time;
        // This is a blend of two sines weighted by r1 and 1 - r1, so f stays within [-1, 1] and
        // the sideways wobble within ±amplitude.
        float f = r1 * Mathf.Sin(t * (speed + rSign1) + r2) + (1 - r1) * Mathf.Sin(t * (speed + rSign2) + r3);
        float g = r4 * Mathf.Sin(t * (speed + rSign3) + r5) + (1 - r4) * Mathf.Sin(t * (speed + rSign4) + r6);

        // Gives the distance beyond 10 units: a target 14 units from the camera gives 4, a target
        // 6 units away gives -4.
        float d = Vector3.Distance(targetPosition, camera.transform.position) - 10f;

        // TransformDirection actually means TransformToWorldSpace.
        Vector3 offsetVector = transform.TransformDirection(amplitude * f, // x
          amplitude * g, // y
          d);

        offsetVector.y += height;

        // The wobble and distance shift are in local axes, and height is added after the
        // conversion, so it is a world-space lift.
        transform.position = targetPosition + offsetVector;
    }

    public void SetTarget(UsableObject obj)
    {
        this.obj = obj;

        target = obj.transform;
        name = name + "(" + target.name + ")";

        // With overrideCOG false, a centre of gravity 0.9 above the pivot clamps height to 0.6,
        // and one below the pivot clamps it to 0.
        if (Utils.FindCenterOfGravity(target, out Vector3 targetCOG) && overrideCOG == false)
        {
            targetCOG -= target.position;
            height = Mathf.Clamp(targetCOG.y, 0, 0.6f);
        }

        var indicatorOffset = obj.GetComponent<IIndicatorOffset>();
        if (indicatorOffset != null)
        {
            // An IIndicatorOffset that overrides replaces the height from the centre of gravity;
            // otherwise its offset is added to it.
            if (indicatorOffset.OverrideCOG())
            {
                height = indicatorOffset.GetHeightOffset();
            }
            else
            {
                height += indicatorOffset.GetHeightOffset();
            }

            transform.localScale = indicatorOffset.GetScale();
        }

        if (OnSetTarget != null)
        {
            OnSetTarget();
        }
    }

    /// <summary>
    /// Returns false with distance 0 whenever SetEnabled(false) was the last call or SetEnabled was
    /// never called, because State defaults to Inactive.
    /// </summary>
    public bool Hit(Ray ray, out float distance)
    {
        if (!IsEnabled)
        {
            distance = 0;
            return false;
        }

        // The ray goes into the indicator's local space because the collider was built from the
        // mesh's local shape and is shared across transforms.
        Vector3 localRayOrigin = transform.InverseTransformPoint(ray.origin);
        Vector3 localRayDir = transform.InverseTransformDirection(ray.direction);
        return collider.HitLocal(localRayOrigin, localRayDir, out distance);
    }

    public void SetEnabled(bool enabled)
    {
        state = enabled ? State.Default : State.Inactive;
    }

    public void SetActive(bool active)
    {
        if (active)
        {
            IsActive = active;
        }
    }

    public void SetVisible(bool visible)
    {
        if (indicator != null)
        {
            indicator.SetActive(visible);
        }

        if (OnVisibilityChanged != null)
        {
            OnVisibilityChanged(visible);
        }
    }

    /// <summary>
    /// With several OnUse handlers, C# invokes them all and returns only the last handler's result;
    /// with none, this returns false.
    /// </summary>
    public bool Use(GameObject user)
    {
        if (OnUse != null)
        {
            return OnUse(user);
        }

        return false;
    }
}
