/*
 * Shows thought bubbles above game objects through a single scene instance. Each request starts a
 * coroutine that spawns a bubble prefab, makes it follow the source, and destroys it afterwards. A
 * timed bubble ends after its duration, or earlier if a NotificationStop flag is raised. An
 * untimed bubble ends only when its flag is raised. The static entry points only log a warning
 * while no instance is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Notifications : MonoBehaviour {
    public GameObject thoughtBubblePrefab;

    private Dictionary<GameObject, GameObject> activeNotifications = new Dictionary<GameObject, GameObject>();

    public static Notifications Instance;

    private void OnEnable() {
        // Only one instance is expected. A second enabled instance logs an error but still
        // replaces the first.
        if (Instance != null)
            Debug.LogError("Notifications instance already present!");
        Instance = this;
    }

    private void OnDisable() {
        Instance = null;
    }

    private IEnumerator ShowThoughtInternal(Thought thought, GameObject source, float duration, NotificationStop stop = null) {
        var go = Instantiate(thoughtBubblePrefab);
        var bubble = go.GetComponent<ThoughtBubble>();
        bubble.Follow = source.transform;
        bubble.Show(thought);
        float elapsed = 0.0f;
        while (elapsed < duration) {
            // The stop flag is checked once per frame, so a raised flag removes the bubble by the
            // next frame. With the default 3 seconds at 30 fps, the loop runs about 90 frames.
            if (stop != null && stop.stop)
                break;
            yield return null;
            elapsed += Time.deltaTime;
        }
        // The bubble may already have been destroyed elsewhere, so it is checked before Destroy.
        if (go != null)
            Destroy(go);
    }

    /// <summary>
    /// Runs until the flag is raised, so stop must not be null.
    /// </summary>
    private IEnumerator ShowThoughtInternal(Thought thought, GameObject source, NotificationStop stop) {
        var go = Instantiate(thoughtBubblePrefab);
        var bubble = go.GetComponent<ThoughtBubble>();
        bubble.Follow = source.transform;
        bubble.Show(thought);
        float elapsed = 0.0f;
        while (true) {
            if (stop.stop)
                break;
            yield return null;
            elapsed += Time.deltaTime;
        }
        if (go != null)
            Destroy(go);
    }

    /// <summary>
    /// Show a notification
    /// </summary>
    /// <param name="thought">Thought to show</param>
    /// <param name="source">The source of the thought, that is, to whom the bubble should be attracted to</param>
    /// <param name="duration">How long to show the notification. Default: 3 seconds</param>
    /// <param name="stop">Notification Stop reference (yield instruction).</param>
    public static void ShowThought(Thought thought, GameObject source, float duration = 3.0f, NotificationStop stop = null) {
        if (Instance != null)
            Instance.StartCoroutine(Instance.ShowThoughtInternal(thought, source, duration, stop));
        else
            Debug.LogWarning("No instance for Notifications!");
    }

    public static void ShowThought(Thought thought, GameObject source, NotificationStop stop) {
        if (Instance != null)
            Instance.StartCoroutine(Instance.ShowThoughtInternal(thought, source, stop));
        else
            Debug.LogWarning("No instance for Notifications!");
    }
}

/// <summary>
/// Shared by the caller and a running bubble coroutine. Setting stop to true ends that bubble.
/// </summary>
public class NotificationStop {
    public bool stop;

    public NotificationStop() {
        stop = false;
    }
}
