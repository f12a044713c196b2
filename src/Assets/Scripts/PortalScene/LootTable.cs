/*
 * Defines the entries used by loot tables. LTObject carries the shared selection fields, and its
 * subclasses wrap what is handed out: a prefab loaded by name, a Resources asset, a direct prefab
 * reference, or a plain value. LTAttribute is itself a loot table of integers and yields a single
 * attribute modifier. LTPreRoom derives the resource paths of a level file and its features from
 * one display name.
 */
using System;
using DataStore;
using DataStore2;
using ProtoBuf;

/// <summary>
/// Common base class for all loot table objects.
/// Holds commonly used properties.
/// </summary>
public class LTObject
{
    public bool enabled = true; // False means disabled
    public float probability = 1f;
    public int minLevel = 1;
    public int maxLevel = 16;
    public int minCount = 0;
    public int maxCount = 99;
    public int cost = 0;
    public int wait = 0;

    /// <summary>
    /// Setting false leaves maxCount unchanged, so unique cannot be cleared through this property.
    /// </summary>
    public bool unique { get { return maxCount == 1; } set { if (value) maxCount = 1; } }
    /// <summary>
    /// Setting true raises minCount to 1 only if it is lower, and setting false changes nothing.
    /// </summary>
    public bool always { get { return minCount >= 1; } set { if (value && minCount < 1) minCount = 1; } }

    public override string ToString()
    {
        return string.Format("enabled: {0}, prob: {1}, minLevel: {2}, maxLevel: {3}, minCount: {4}, maxCount: {5}, cost: {6}, wait: {7}",
            enabled, probability, minLevel, maxLevel, minCount, maxCount, cost, wait);
    }
}

[Serializable]
public class LTGameObject : LTObject
{
    public int ilevel;
    public ItemType type;
    public string name = string.Empty;

    public UnityEngine.GameObject Load()
    {
        return Utils.LoadPrefab(name);
    }

    public UnityEngine.GameObject Instantiate(UnityEngine.Vector3 position)
    {
        var prefab = Load();
        // The clone takes the prefab's own rotation rather than identity.
        return UnityEngine.Object.Instantiate(prefab, position, prefab.transform.rotation);
    }

    public override string ToString()
    {
        return string.Format("name: {0}, level: {1}, type: {2}, {3}", name, ilevel, type, base.ToString());
    }
}

/// <summary>
/// Base class for resource wrapper classes
/// </summary>
/// <typeparam name="T">Type of the resource</typeparam>
[Serializable]
public class LTResource<T> : LTObject
    where T : UnityEngine.Object
{
    public string name = string.Empty;

    public T Instantiate()
    {
        // Despite the name, this only loads the asset from its Resources path and does not clone
        // it.
        return UnityEngine.Resources.Load<T>(name);
    }
}

[Serializable]
public class LTBinaryResource : LTResource<UnityEngine.TextAsset>
{

}

[Serializable]
public class LTPrefab : LTObject
{
    public UnityEngine.GameObject prefab;

    public UnityEngine.GameObject Instantiate()
    {
        return UnityEngine.Object.Instantiate(prefab);
    }

    public static implicit operator UnityEngine.GameObject(LTPrefab p)
    {
        // Converts to the prefab reference itself without instantiating it.
        return p.prefab;
    }
}

/// <summary>
/// Representation of a loot table item for values
/// </summary>
/// <typeparam name="T">Type of the value</typeparam>
[Serializable]
public class LTValue<T> : LTObject
{
    public T value;

    public LTValue()
    {
        value = default(T);
    }

    public LTValue(T value)
    {
        this.value = value;
    }

    public LTValue(T value, float probability)
    {
        this.value = value;
        this.probability = probability;
    }

    public static implicit operator T(LTValue<T> v)
    {
        return v.value;
    }

    public override string ToString()
    {
        return string.Format("value: {0}, {1}", value, base.ToString());
    }
}

[Serializable]
public class LTContentType : LTValue<ContentType>
{

}

/// <summary>
/// Loot table with integer source model for choosing a single attribute modifier
/// </summary>
public class LTAttribute : LootTable<LTValue<int>>
{
    public Attributes.Type type;

    /// <summary>
    /// Adds one entry of weight 1 for each integer from minValue to maxValue inclusive, so 2..4
    /// gives three entries. If minValue is greater than maxValue the table is empty. The
    /// probability and unique flag are set on the table object itself.
    /// </summary>
    public LTAttribute(Attributes.Type type, int minValue, int maxValue, int probability)
        : base(null)
    {
        this.type = type;
        this.probability = probability;
        unique = true; // LTAttributes with repeats are very powerful -> flag as unique
        for (var i = minValue; i <= maxValue; i++)
        {
            this.Add(new LTValue<int>(i, 1)); // Assumes equal probability
        }
    }

    public AttributeModifier Get()
    {
        // The first result found becomes the modifier, and null is returned if the query yields
        // nothing.
        var result = this.Query(1, 0, null);
        foreach (var m in result)
        {
            var modifier = new AttributeModifier();
            modifier.type = type;
            modifier.value = m.value;
            return modifier;
        }
        return null;
    }
}

/// <summary>
/// Loot table item for loading pre-made rooms
/// </summary>
[Serializable]
public class LTPreRoom : LTBinaryResource
{
    public LTBinaryResource features = new LTBinaryResource();
    [UnityEngine.SerializeField]
    string displayName = string.Empty;

    /// <summary>
    /// This hides the inherited name. Setting it stores the display name and derives both asset
    /// paths: "Crypt" gives "Levels/Crypt" and "Levels/Features/Crypt". Access through a base-class
    /// reference sees the path, not the display name.
    /// </summary>
    public string name
    {
        get { return displayName; }
        set
        {
            displayName = value;
            base.name = "Levels/" + value;
            features.name = "Levels/Features/" + value;
        }
    }

    public override string ToString()
    {
        return string.Format("name: {0}, {1}", name, base.ToString());
    }
}
