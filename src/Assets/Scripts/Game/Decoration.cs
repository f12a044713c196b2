/*
 * Builds decoration objects from a list of loot-table prefab assets. CreateDecor makes an empty
 * parent object at the given pose, turns each listed asset into a loot table, and draws from it
 * once using the caller's random generator. It then instantiates every drawn prefab under that
 * parent through InstantiatePrefab. The other methods only read and edit the list.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class Decoration : ScriptableObject
{
    public List<LootTableAssetPrefab> decors = new List<LootTableAssetPrefab>();

    public List<LootTableAssetPrefab> GetDecors()
    {
        return decors;
    }

    public void AddDecor()
    {
        // Adds an empty slot; CreateDecor reads every slot, so each one needs an asset assigned
        // before it runs.
        decors.Add(null);
    }

    public bool RemoveGroup(LootTableAssetPrefab decor)
    {
        return decors.Remove(decor);
    }
    
    public GameObject CreateDecor(Transform parent, Vector3 position, Quaternion rotation, PseudoRandom rng = null) {
        GameObject decorObject = new GameObject("decor");
        decorObject.transform.position = position;
        // The world position is set before parenting, so the object keeps that world position
        // under the new parent; scale and rotation are set afterwards, so they are relative to the
        // parent.
        decorObject.transform.parent = parent;
        decorObject.transform.localScale = Vector3.one;
        decorObject.transform.localRotation = rotation;

        foreach(LootTableAssetPrefab ltprefab in this.decors) {
            var table = ltprefab.ToLootTable();
            // The same rng is shared by every table, so a seeded generator gives the same draws
            // for the same list.
            table.rng = rng;

            var entries = table.Query(1);
            foreach(LTPrefab entry in entries) {
                // create prefab
                InstantiatePrefab(entry.prefab, decorObject.transform, decorObject.transform.position, Quaternion.identity);
            }
        }

        return decorObject;
    }

    GameObject InstantiatePrefab(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        GameObject go = GameObject.Instantiate(prefab, position, Quaternion.identity);
        go.transform.parent = parent;
        // The child spawns at the parent's position, so adding the prefab's stored local position
        // places it at that offset from the decor origin.
        go.transform.localPosition += prefab.transform.localPosition;
        go.transform.localRotation = rotation;
        go.transform.localScale = prefab.transform.localScale;

        return go;
    }
}
