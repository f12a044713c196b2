/*
 * Decorates a wall piece once at Start. One randomly picked shadow prefab and one randomly picked
 * top prefab are spawned as children at the wall's position and rotation. The prefab lists are
 * then cleared to null. A null pick logs a warning and is skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using Extensions;

public class WallElement : MonoBehaviour {
    public List<GameObject> shadowPrefabs = new List<GameObject>();
    public List<GameObject> topPrefabs = new List<GameObject>();

    void Start() {
        if (Random.Range(0f, 1f) < 1.0f) {
            CreateShadow();
        }
        if (Random.Range(0f, 1f) < 1.0f) {
            CreateTop();
        }
        // Both lists are set to null after use, so CreateTop and CreateShadow cannot run again.
        shadowPrefabs = null;
        topPrefabs = null;
    }

    void CreateTop() {
        InstantiatePrefab(topPrefabs.TakeOneRandom());
    }

    void CreateShadow() {
        InstantiatePrefab(shadowPrefabs.TakeOneRandom());
    }

    void InstantiatePrefab(GameObject prefab) {
        if (prefab == null) {
            Debug.LogWarning("Trying to instantiate null prefab!");
            return;
        }
        GameObject go = Instantiate(prefab, transform.position, transform.rotation);
        if (go == null) {
            return;
        }
        // The clone is parented to the wall, so it moves and is destroyed with it.
        go.transform.parent = transform;
    }
}
