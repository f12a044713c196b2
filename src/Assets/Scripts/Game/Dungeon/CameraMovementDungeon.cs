/*
 * Moves an orthographic dungeon camera that always sits at a fixed offset along the normalized
 * (1,1,-1) direction from the ground point it views. FixedUpdate smooth-damps toward
 * targetPosition, toward a followed transform, or toward the midpoint of the two. Drag input pans
 * the camera directly and clears targetPosition, and the Focus methods clear both targets and
 * interpolate in coroutines. Zoom multiplies the base size 5 and is clamped by minZoom and
 * maxZoom, with maxZoom picked in Start from the dungeon level; every change calls OnZoomUpdate.
 * Dungeon events are subscribed in Start and released in OnDestroy, and Interaction events in
 * OnEnable and OnDisable.
 */
using System;
using System.Collections;

using UnityEngine;

using Extensions;

[RequireComponent(typeof(Camera))]
public class CameraMovementDungeon : MonoBehaviour {

    private Camera camera;
    const float size = 5f;

    public float zoom = 1f;
    public float minZoom = 0.5f;
    public float maxZoom = 1.5f;

    public float maxCampZoom = 1f;
    public float maxDungeonZoom = 1.5f;

    public float distance = 10f;
    public float smoothing = 0.7f;
    public float followDamping = 0.8f;
    public bool followPlayer = false;

    public System.Action OnZoomUpdate;

    Transform lookAt = null;
    Vector3? targetPosition;

    /// <summary>
    /// Each component is about 0.577, so with distance 10 the offset is about (5.77, 5.77, -5.77).
    /// </summary>
    readonly Vector3 cameraDir = Vector3.Normalize(new Vector3(+1f, +1f, -1f));
    Vector3 cameraOffset;

    Vector3 smoothMove = Vector3.zero;
    Vector3 _cachedVelocity = Vector3.zero;

    void Awake() {
        cameraOffset = distance * cameraDir;

        // Placing the camera at the offset and looking at the origin makes transform.forward point
        // along -cameraDir, which the pan ray relies on.
        transform.position = cameraOffset;
        transform.LookAt(Vector3.zero, Vector3.up);

        camera = GetComponent<Camera>();
        camera.orthographicSize = zoom;
        // UpdateZoom replaces the size set above with zoom * size, 5 at the default zoom of 1.
        UpdateZoom();

        SetTarget(null);
    }

    void Start() {
        if (Dungeon.active != null) {
            // Level 0 or below uses the camp limit (default 1), deeper levels use the dungeon
            // limit (default 1.5); the current zoom is not re-clamped here.
            if(DungeonState.ddata.level <= 0) {
                maxZoom = maxCampZoom;
            }
            else {
                maxZoom = maxDungeonZoom;
            }

            Dungeon.active.OnClickTarget += OnClickTargetListener;
            Dungeon.active.OnRoomShowing += OnRoomShowingListener;

            if(Dungeon.active.Player != null) {
                SetTarget(Dungeon.active.Player.transform);
            }
        }
    }

    void OnDestroy() {
        if (Dungeon.active != null)
        {
            Dungeon.active.OnClickTarget -= OnClickTargetListener;
            Dungeon.active.OnRoomShowing -= OnRoomShowingListener;
        }
    }

    void OnEnable() {
        Interaction.Instance.OnInteractionMove += OnInteractionMoveListener;
        Interaction.Instance.OnInteractionZoom += OnZoomListener;
    }

    void OnDisable() {
        Interaction.Instance.OnInteractionZoom -= OnZoomListener;
        Interaction.Instance.OnInteractionMove -= OnInteractionMoveListener;
    }

    /// <summary>
    /// When a non-tunnel room is shown and the player's target cell is the cell across one of its
    /// doors, the camera aims at the room centre on the ground plane. SetTarget(Vector3) leaves
    /// lookAt as it is, so FixedUpdate then averages the room centre with the followed player.
    /// </summary>
    void OnRoomShowingListener(Room room) {
        if (room.tunnel) return;

        if (Dungeon.active.Player == null) return;
        CharacterBehaviour player = Dungeon.active.Player.GetComponent<CharacterBehaviour>();
        if (player == null) return;

        Target target = player.GetTarget();
        if (target.Type == Target.TargetType.None) return;

        Cell cell = Dungeon.active.grid.WorldToCell(target.position);
        if (cell == null) return;

        foreach(Cell doorCell in room.doors)
        {
            if (doorCell == null) continue;

            Cell neighborDoor = Room.TryGetNeighborDoor(doorCell);
            if (neighborDoor == null) continue;

            if (neighborDoor == cell)
            {
                Vector3 pos = room.center.ToWorld();
                pos.y = 0f;

                SetTarget(pos);
            }
        }
    }

    /// <summary>
    /// A one-shot flag that the next click event consumes instead of refocusing.
    /// </summary>
    bool _ignoreSetTarget = false;
    public void IgnoreNextSetTarget() {
        _ignoreSetTarget = true;
    }

    void OnClickTargetListener(Target target) {
        if (_ignoreSetTarget) {
            _ignoreSetTarget = false;
            return;
        }

        // SetTarget fills targetPosition, but it is cleared right after, so FixedUpdate follows
        // only lookAt through its else branch.
        SetTarget(Dungeon.active.Player.transform);
        targetPosition = null;
    }

    void OnInteractionMoveListener(Vector3 move) {
        // Converts a pixel drag to world units: divide by the screen size, then multiply by the
        // view width 2*size*aspect and height 2*size. For example, 100 px on a 1000 px wide screen
        // at size 5 and aspect 1.6 gives 0.1 * 16 = 1.6 units.
        move = move.Scale(1f / Screen.width, 1f / Screen.height, 1f);
        move = move.Scale(
            2f * Camera.main.orthographicSize * Camera.main.aspect,
            2f * Camera.main.orthographicSize,
            1f
        );

        // Exponential smoothing: with smoothing 0.7 the new move weighs 70% and the previous
        // smoothed move 30%.
        smoothMove = move * smoothing + smoothMove * (1 - smoothing);

        move = transform.TransformDirection(new Vector3(-smoothMove.x, -smoothMove.y, 0f));

        Vector3 targetPosition;
        // A ray cast along forward from the shifted camera finds the new ground point, which is
        // clamped to the dungeon bounds per component before the offset is reapplied. If the ray
        // misses, the camera does not move.
        if (Utils.IntersectRayZeroPlane(new Ray(transform.position + move, transform.forward), out targetPosition))
        {
            targetPosition = Vector3.Min(targetPosition, Dungeon.active.bounds.max);
            targetPosition = Vector3.Max(targetPosition, Dungeon.active.bounds.min);

            this.targetPosition = null;
            transform.position = targetPosition + cameraOffset;
        }

        SetTarget(null);
    }

    void OnZoomListener(float amount) {
        // Dividing means an amount above 1 shrinks the view. For example, zoom 1 with amount 2
        // gives 0.5, which equals the default minZoom.
        zoom = Mathf.Clamp(zoom / amount, minZoom, maxZoom);
        UpdateZoom();
    }

    void UpdateZoom() {
        camera.orthographicSize = zoom * size;
        if(OnZoomUpdate != null) {
            OnZoomUpdate();
        }
    }

    public void Shake(float duration = 1f, float interval = 0.05f, float amount = 1f) {
        StartCoroutine(Utils.Shake(transform, duration, interval, amount));
    }

    /// <summary>
    /// _cachedVelocity carries over between steps so SmoothDamp eases continuously, with
    /// followDamping (0.8 s) as its smooth time.
    /// </summary>
    void FixedUpdate() {
        if(targetPosition != null) {
            var tpos = targetPosition.Value;

            // if there's a followed character, average focus 
            if (lookAt != null) {
                // With both a fixed point and a followed transform, the camera aims halfway
                // between them.
                tpos = 0.5f * (tpos + (lookAt.position + cameraOffset));
            }

            transform.position = Vector3.SmoothDamp(transform.position, tpos, ref _cachedVelocity, followDamping);
        }
        else if (lookAt != null) {
            var tpos = lookAt.position + cameraOffset;
            transform.position = Vector3.SmoothDamp(transform.position, tpos, ref _cachedVelocity, followDamping);
        }
    }

    /// <summary>
    /// A null target stops following but keeps any earlier targetPosition, so FixedUpdate may still
    /// move toward it.
    /// </summary>
    public void SetTarget(Transform target, bool immediate = false) {
        lookAt = target;

        // sets focus from a target
        if (target != null) {
            targetPosition = target.position + cameraOffset;

            if (immediate) {
                transform.position = (Vector3)targetPosition;
            }
        }
    }

    public void SetTarget(Vector3 target, bool immediate = false) {
        // The argument is the ground point to view, so the offset is added to get the camera
        // position.
        targetPosition = target + cameraOffset;
        if (immediate) {
            transform.position = (Vector3)targetPosition;
        }
    }

    public void Focus(Vector3 target, Vector2 offset, float duration = 0.25f) {
        if(camera == null) {
            return;
        }

        // The offset is measured in half view widths (orthographicSize * aspect) and rotated into
        // camera axes. For example, (0.5, 0) shifts the view by a quarter of its width.
        float scale = camera.orthographicSize * camera.aspect;
        Vector3 worldOffset = scale * (transform.localRotation * (Vector3)offset);

        // Clearing both targets keeps FixedUpdate from pulling against the interpolation.
        lookAt = null;
        targetPosition = null;

        StartCoroutine(InterpolatePosition(target + cameraOffset + worldOffset, duration));
    }

    public void Focus(Transform target, Vector2 offset, float duration = 0.25f, bool zoom = false) {
        if (camera == null) {
            return;
        }

        lookAt = null;
        targetPosition = null;

        float targetZoom = this.zoom;
        // Only when zoom is requested does the coroutine lerp zoom down to minZoom; otherwise
        // start and end zoom are equal.
        if (zoom) { targetZoom = minZoom; }

        StartCoroutine(Focus(target, offset, this.zoom, targetZoom, duration));
    }

    IEnumerator InterpolatePosition(Vector3 target, float duration)
    {
        Vector3 start = transform.position;

        for (float elapsed = 0f; true; elapsed += Time.deltaTime)
        {
            // The position at t = 1 is applied before the break, so the camera ends exactly on the
            // target.
            float t = Mathf.Clamp01(elapsed / duration);
            transform.position = Vector3.Lerp(start, target, t);
            
            if(t >= 1f) { break; }
            yield return null;
        }
    }

    /// <summary>
    /// The offset and target position are recomputed every frame because the zoom changes the view
    /// size and the target may move.
    /// </summary>
    IEnumerator Focus(Transform target, Vector2 offset, float startZoom, float targetZoom, float duration) {
        Vector3 start = transform.position;

        for (float elapsed = 0f; true; elapsed += Time.deltaTime) {
            float t = Mathf.Clamp01( elapsed / duration );
            // The loop exits at t >= 1 before applying, and also if the target is destroyed; the
            // final position is then set after the loop.
            if(t >= 1f || target == null) { break; }

            // update zoom factor
            zoom = Mathf.Lerp(startZoom, targetZoom, t);

            UpdateZoom();

            float scale = camera.orthographicSize * camera.aspect;
            Vector3 worldOffset = scale * (transform.localRotation * (Vector3)offset);
            Vector3 position = target.transform.position + cameraOffset + worldOffset;

            transform.position = Vector3.Lerp(start, position, t);

            yield return null;
        }

        // snap to the final position
        if (target == null) { yield break; }
        float finalScale = camera.orthographicSize * camera.aspect;
        Vector3 finalOffset = finalScale * (transform.localRotation * (Vector3)offset);

        transform.position = target.transform.position + cameraOffset + finalOffset;
    }
}
