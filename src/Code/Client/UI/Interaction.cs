/*
 * Needs two calls per frame in order: Update reads touches or the mouse and accumulates movement,
 * zoom and a pending tap, then Process fires the events and resets them. Two or more touches form
 * a pinch that only zooms; one touch or the mouse button gives taps and drags. Events are held
 * back while disabled or while a Screen panel is open, but Process clears the accumulated input
 * anyway, so it is dropped rather than delivered later.
 */
using System;
using UnityEngine;

// Turns the pointer (mouse or touches) into taps, drags and zooms, in screen coordinates.
public class Interaction
{
    const float TapThreshold = 20f;         // pixels a press may move and still be a tap
    const float ScrollZoomStep = 1.1f;      // zoom factor of one scroll wheel step

    private static Interaction instance;

    public static bool Enabled { get; set; } = true;

    public static Interaction Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Interaction();
            }
            return instance;
        }
    }

    public event Action<Vector3> OnInteractionMove;
    public event Action<float> OnInteractionZoom;
    public event Action<Vector3> OnInteractionTap;

    public Vector3 Position { get; private set; }

    bool pressed;
    /// <summary>
    /// After the last finger lifts, the frame still uses the last touch position instead of the
    /// mouse, then touching turns false.
    /// </summary>
    bool touching;
    bool dragging;
    bool pinched;
    Vector3 pressPosition;
    Vector3 lastPosition;
    float pinchDistance;

    bool tap;
    Vector3 tapPosition;
    Vector3 move;
    float zoom = 1f;

    // Reads the input of this frame
    public void Update()
    {
        int touches = Input.touchCount;

        if (touches >= 2)
        {
            Vector2 a = Input.GetTouch(0).position;
            Vector2 b = Input.GetTouch(1).position;
            float distance = (a - b).magnitude;

            // The first pinch frame only records the distance; later frames scale zoom by the
            // ratio, so 100 to 120 pixels multiplies it by 1.2.
            if (pinched && pinchDistance > 0f && distance > 0f)
            {
                zoom *= distance / pinchDistance;
            }

            pinchDistance = distance;
            pinched = true;
            // pressed and pinched stay set so that lifting the fingers afterwards is not taken for
            // a tap or a drag.
            pressed = true;
            touching = true;
            Position = (a + b) * 0.5f;
            lastPosition = Position;
            return;
        }

        bool down;
        Vector3 position;
        if (touches == 1)
        {
            Touch touch = Input.GetTouch(0);
            position = touch.position;
            down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            touching = true;
        }
        else if (touching)
        {
            position = lastPosition;
            down = false;
        }
        else
        {
            position = Input.mousePosition;
            down = Input.GetMouseButton(0);
        }

        Position = position;

        if (down)
        {
            if (!pressed)
            {
                pressed = true;
                dragging = false;
                pressPosition = position;
            }
            else
            {
                // A press moved 15 pixels and released is still a tap, while one moved 25 pixels
                // starts a drag; only frame-to-frame steps are then added, so the distance before
                // the drag started is not moved.
                if (!dragging && !pinched && (position - pressPosition).magnitude > TapThreshold)
                {
                    dragging = true;
                }
                if (dragging)
                {
                    move += position - lastPosition;
                }
            }
        }
        else
        {
            if (pressed && !dragging && !pinched)
            {
                tap = true;
                tapPosition = position;
            }

            pressed = false;
            dragging = false;
            pinched = false;
            touching = touches > 0;
        }

        lastPosition = position;
        // Cleared so the next pinch records a fresh distance instead of scaling against an old
        // one.
        pinchDistance = 0f;

        float scroll = Input.mouseScrollDelta.y;
        if (scroll != 0f)
        {
            // Each wheel step multiplies zoom by 1.1, so two steps up give 1.21 and one step down
            // about 0.909.
            zoom *= Mathf.Pow(ScrollZoomStep, scroll);
        }
    }

    // Fires the events of what Update read
    public void Process()
    {
        bool fire = Enabled && !UIManager.ControlOverUI;

        if (fire && move != Vector3.zero && OnInteractionMove != null)
        {
            OnInteractionMove(move);
        }
        if (fire && zoom != 1f && OnInteractionZoom != null)
        {
            OnInteractionZoom(zoom);
        }
        if (fire && tap && OnInteractionTap != null)
        {
            OnInteractionTap(tapPosition);
        }

        tap = false;
        move = Vector3.zero;
        zoom = 1f;
    }
}
