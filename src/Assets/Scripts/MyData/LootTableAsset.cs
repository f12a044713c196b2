/*
 * Base for ScriptableObject loot tables; subclasses own the typed entry list, and ToLootTable
 * passes it to a new LootTable.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public abstract class LootTableAsset<T> : ScriptableObject where T : LTObject, new() {
    public abstract List<T> GetEntries();

    public abstract void AddEntry();
    public abstract bool RemoveEntry(T obj);

    public LootTable<T> ToLootTable() {
        return new LootTable<T>(GetEntries());
    }
}
