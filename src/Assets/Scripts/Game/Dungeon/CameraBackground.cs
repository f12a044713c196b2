/*
 * Builds a full quad mesh at startup and assigns it to this object's MeshFilter, adding a
 * MeshFilter and MeshRenderer when either is missing. Vertex colors give the quad a vertical
 * gradient from colorB at the bottom to colorA at the top. No material is assigned here.
 */
using UnityEngine;

using Extensions;

public class CameraBackground : MonoBehaviour {

    [SerializeField] Color colorA;
    [SerializeField] Color colorB;

    void Awake() {
        Mesh mesh = new Mesh();

        // The corners span -1 to 1 in x and y at z = 1, in the order bottom-left, top-left,
        // bottom-right, top-right.
        mesh.vertices = new Vector3[] {
            new Vector3(-1f, -1f, 1f),
            new Vector3(-1f, 1f, 1f),
            new Vector3(1f, -1f, 1f),
            new Vector3(1f, 1f, 1f)
        };

        mesh.uv = new Vector2[] {
            new Vector2(0f, 0f),
            new Vector2(0f, 1f),
            new Vector2(1f, 0f),
            new Vector2(1f, 1f)
        };

        // Colors follow the vertex order, so y = -1 gets colorB and y = 1 gets colorA, and the
        // renderer blends them between.
        mesh.colors = new Color[] {
            colorB,
            colorA,
            colorB,
            colorA
        };

        // Two triangles share the edge from vertex 1 to vertex 2, which together cover the whole
        // square.
        mesh.triangles = new int[] {
            0, 1, 2,
            2, 1, 3
        };

        MeshFilter mf = GetComponent<MeshFilter>();
        if(mf == null) {
            mf = gameObject.AddComponent<MeshFilter>();
        }

        MeshRenderer mr = GetComponent<MeshRenderer>();
        if(mr == null) {
            mr = gameObject.AddComponent<MeshRenderer>();
        }

        mf.sharedMesh = mesh;
    }

}
