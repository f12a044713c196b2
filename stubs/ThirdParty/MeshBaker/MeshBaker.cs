// Stand-in for Digital Opus' Mesh Baker (not here): renderer tooling that combines nothing; Apply gives a result object with an empty mesh, as DungeonCreator.BakeMesh expects.
using System.Collections.Generic;
using UnityEngine;
using DigitalOpus.MB.Core;

/// <summary>
/// Returns true without any checks, whereas Mesh Baker can return false when an add or delete
/// fails.
/// </summary>
public class MB2_TextureBakeResults : ScriptableObject
{
    public Material[] materials = new Material[0];
}

public class MB3_TextureBaker : MonoBehaviour
{
    public MB2_TextureBakeResults textureBakeResults;
    public Material resultMaterial;
    public List<GameObject> objsToMesh = new List<GameObject>();

    // No atlas is made: the results list the source materials of the objects, as a real bake would.
    public void CreateAtlases()
    {
        var found = new List<Material>();
        foreach (GameObject go in objsToMesh)
        {
            if (go == null)
                continue;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
            {
                Material m = r.sharedMaterial;
                if (m != null && !found.Contains(m))
                    found.Add(m);
            }
        }
        textureBakeResults.materials = found.ToArray();
    }
}

public class MB3_MeshBaker : MonoBehaviour
{
    public MB2_TextureBakeResults textureBakeResults;
    public MB3_MeshCombinerSingle meshCombiner = new MB3_MeshCombinerSingle();

    private readonly List<GameObject> objectsToCombine = new List<GameObject>();

    public bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource)
    {
        if (gos != null)
        {
            foreach (GameObject go in gos)
            {
                if (go != null && !objectsToCombine.Contains(go))
                    objectsToCombine.Add(go);
            }
        }
        if (deleteGOs != null)
        {
            foreach (GameObject go in deleteGOs)
                objectsToCombine.Remove(go);
        }
        if (disableRendererInSource)
        {
            foreach (GameObject go in objectsToCombine)
            {
                Renderer r = go.GetComponent<Renderer>();
                if (r != null)
                    r.enabled = false;
            }
        }
        return true;
    }

    public void Apply()
    {
        // Only the first call builds the result object; later calls change nothing, whereas Mesh
        // Baker's Apply rewrites the combined mesh each time.
        if (meshCombiner.resultSceneObject == null)
        {
            meshCombiner.resultSceneObject = new GameObject("CombinedMesh-" + name);
            var meshObject = new GameObject(name + "-mesh");
            meshObject.transform.parent = meshCombiner.resultSceneObject.transform;
            meshObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            meshObject.AddComponent<MeshRenderer>();
        }
    }
}

namespace DigitalOpus.MB.Core
{
    public class MB3_MeshCombinerSingle
    {
        public GameObject resultSceneObject;
    }
}
