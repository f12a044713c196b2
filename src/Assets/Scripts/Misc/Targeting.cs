using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a marker prefab on targeted cells, with at most one marker per cell at a time. Each marker
/// stays in a latent state for latentDuration seconds, then switches state via ChangeState and
/// lives until duration seconds have passed in total. A StopEvent can cut either phase short. The
/// static TargetCell forwards to the scene instance, or warns if none exists.
/// </summary>
public class Targeting : MonoBehaviour {
    static Targeting _instance;

    private Dictionary<Cell, TargetMarker> markers = new Dictionary<Cell, TargetMarker>();

    void Awake() {
        if (_instance != null)
            Debug.LogError("Another Targeting instance found!");
        _instance = this;
    }

    void OnDestroy() {
        _instance = null;
    }

    private void TargetCellInternal(Cell cell, GameObject targetingPrefab, float duration, float latentDuration, StopEvent stop) {
        TargetMarker marker;
        // A cell that already has a live marker ignores the request, including its duration and
        // stop event.
        if (markers.ContainsKey(cell))
            return;
        var go = Instantiate(targetingPrefab, cell.ToWorld(), targetingPrefab.transform.rotation);
        marker = go.GetComponent<TargetMarker>();
        markers.Add(cell, marker);
        StartCoroutine(MarkerRoutine(cell, marker, duration, latentDuration, stop));
    }

    /// <summary>
    /// With duration 2 and latentDuration 0.5, the state switches after 0.5 s and the marker is
    /// removed 1.5 s later. If latentDuration is duration or more, the marker is removed right
    /// after switching.
    /// </summary>
    IEnumerator MarkerRoutine(Cell cell, TargetMarker marker, float duration, float latentDuration, StopEvent stop) {
        float t = 0.0f;
        while (t < latentDuration) {
            if (stop != null && stop.IsStopped) {
                RemoveMarker(cell, marker);
                yield break;
            }
            yield return null;
            t += Time.deltaTime;
        }
        marker.ChangeState();
        t = 0.0f;
        while (t < (duration - latentDuration)) {
            if (stop != null && stop.IsStopped) {
                RemoveMarker(cell, marker);
                yield break;
            }
            yield return null;
            t += Time.deltaTime;
        }
        RemoveMarker(cell, marker);
    }

    /// <summary>
    /// Destroys the marker and frees its cell so it can be targeted again.
    /// </summary>
    void RemoveMarker(Cell cell, TargetMarker marker) {
        Destroy(marker.gameObject);
        markers.Remove(cell);
    }

    /// <summary>
    /// Mark the target cell with a particles animation for <param name="duration"/> seconds.
    /// If the marker is still active, ignores new targeting.
    /// </summary>
    /// <param name="cell">Target cell to mark.</param>
    public static void TargetCell(Cell cell, GameObject targetingPrefab, float duration, float latentDuration, StopEvent stop = null) {
        if (_instance == null) {
            Debug.LogWarning("No Targeting Instance, ignoring...");
            return;
        }

        _instance.TargetCellInternal(cell, targetingPrefab, duration, latentDuration, stop);
    }
}
