/*
 * Holds editable LTGameObject loot entries as a serialized list that the base class turns into a
 * LootTable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LootTableAssetBundle : LootTableAsset<LTGameObject> {
    [SerializeField]
    public List<LTGameObject> entries = new List<LTGameObject>();

    public override List<LTGameObject> GetEntries() {
        return entries;
    }

    public override void AddEntry() {
        entries.Add(new LTGameObject());
    }

    /// <summary>
    /// List.Remove drops only the first matching entry and returns false when none is found.
    /// </summary>
    public override bool RemoveEntry(LTGameObject obj) {
        return entries.Remove(obj);
    }
}
