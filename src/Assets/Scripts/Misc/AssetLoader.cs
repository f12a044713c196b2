/*
 * Keeps its tables in static dictionaries, so what one instance loads is shared by every caller
 * and outlives that instance. Lookups check the level's included prefabs before the game-wide
 * ones, so an included prefab with the same name shadows a loaded one until UnloadAssets clears
 * the included table. Sprites live in their own table, which UnloadAssets leaves alone, and
 * LoadAssets overwrites entries with the same name instead of duplicating them.
 */
using System.Collections.Generic;
using UnityEngine;

// Registry of the game's prefabs and icons by name. LoadAssets registers every name of the
// serialized asset lists for the whole game; IncludeAsset adds a level's own prefabs, which
// UnloadAssets drops again.
public class AssetLoader : MonoBehaviour
{
    [SerializeField]
    private List<ResourceAsset> assets = new List<ResourceAsset>();
    [SerializeField]
    private List<ResourceAsset> sprites = new List<ResourceAsset>();

    private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
    private static readonly Dictionary<string, Object> included = new Dictionary<string, Object>();
    private static readonly Dictionary<string, Sprite> loadedSprites = new Dictionary<string, Sprite>();

    public void LoadAssets()
    {
        foreach (var list in assets)
        {
            foreach (var name in list.names)
            {
                // A name whose load returns null is skipped, so later lookups of it return null
                // instead of throwing.
                var asset = list.Load<GameObject>(name);
                if (asset != null)
                {
                    loaded[name] = asset;
                }
            }
        }

        foreach (var list in sprites)
        {
            foreach (var name in list.names)
            {
                var sprite = list.Load<Sprite>(name);
                if (sprite != null)
                {
                    loadedSprites[name] = sprite;
                }
            }
        }
    }

    public static bool ContainsAsset(string name)
    {
        return loaded.ContainsKey(name) || included.ContainsKey(name);
    }

    public static void IncludeAsset(GameObject asset)
    {
        // Keyed by the GameObject's name; a second prefab with that name replaces the first.
        included[asset.name] = asset;
    }

    public static void UnloadAssets()
    {
        included.Clear();
    }

    public static T GetAssetByName<T>(string name) where T : Object
    {
        Object asset;
        if (included.TryGetValue(name, out asset) || loaded.TryGetValue(name, out asset))
        {
            // The as cast gives null when the stored object is not a T, the same result as an
            // unknown name.
            return asset as T;
        }
        return null;
    }

    public static Sprite GetSpriteByName(string name)
    {
        Sprite sprite;
        loadedSprites.TryGetValue(name, out sprite);
        return sprite;
    }
}
