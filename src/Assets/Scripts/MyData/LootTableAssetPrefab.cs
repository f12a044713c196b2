/*
 * Holds editable LTPrefab loot entries as a serialized list that the base class turns into a
 * LootTable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LootTableAssetPrefab : LootTableAsset<LTPrefab> {
    [SerializeField]
    public List<LTPrefab> entries = new List<LTPrefab>();

    public override List<LTPrefab> GetEntries() {
        return entries;
    }

    public override void AddEntry() {
        entries.Add(new LTPrefab());
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and returns false if absent.
    /// </summary>
    public override bool RemoveEntry(LTPrefab obj) {
        return entries.Remove(obj);
    }
}
