using UnityEngine;
using System.Collections;

internal class AnimateTiledTexture : MonoBehaviour {

    int index = 0;

    public int columns = 2;
    public int rows = 2;

    public float framesPerSecond = 10f;

    void Start() {
        StartCoroutine(updateTiling());
        // Set the scale of the texture.
        // (we could do this in the Inspector as well)
        Vector2 size = new Vector2(1f / columns, 1f / rows);
        // sharedMaterial changes every renderer using this material, not only this one.
        GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", size);
    }

    IEnumerator updateTiling() {
        while (true) {
            GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(1f / columns, 1f / rows));
            // Move to the next index
            index++;
            // Wraps after rows * columns frames. The increment comes first, so the first frame
            // shown is index 1.
            if (index >= rows * columns) {
                index = 0;
            }

            // Split into x and y indexes
            Vector2 offset = new Vector2((float)index / columns - index / columns,
                                            (float)(index / columns) / rows);

            // Apply offset
            GetComponent<Renderer>().sharedMaterial.SetTextureOffset("_MainTex", offset);

            yield return new WaitForSeconds((1f / framesPerSecond));
        }
    }
}
