/*
 * Holds editable LTPreRoom loot entries as a serialized list that the base class turns into a
 * LootTable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LootTableAssetPreRoom : LootTableAsset<LTPreRoom> {
    [SerializeField]
    public List<LTPreRoom> entries = new List<LTPreRoom>();

    public override List<LTPreRoom> GetEntries() {
        return entries;
    }

    public override void AddEntry() {
        entries.Add(new LTPreRoom());
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and returns false if absent.
    /// </summary>
    public override bool RemoveEntry(LTPreRoom obj) {
        return entries.Remove(obj);
    }
}
