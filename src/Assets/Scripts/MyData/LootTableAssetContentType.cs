/*
 * Holds editable LTContentType loot entries as a serialized list that the base class turns into a
 * LootTable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LootTableAssetContentType : LootTableAsset<LTContentType> {
    [SerializeField]
    public List<LTContentType> entries = new List<LTContentType>();

    public override List<LTContentType> GetEntries() {
        return entries;
    }

    public override void AddEntry() {
        entries.Add(new LTContentType());
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and returns false when none is found.
    /// </summary>
    public override bool RemoveEntry(LTContentType obj) {
        return entries.Remove(obj);
    }
}
