/*
 * For each object in groups, keeps exactly one child active and chooses it at random in Awake.
 * Before deactivating each child, it records the child's local position, scale and rotation in
 * jagged arrays indexed first by group and then by child. Nothing in this class reads those arrays
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

using Extensions;

public class DecoBehaviour : MonoBehaviour
{
    public List<GameObject> groups = new List<GameObject>();
    /// <summary>
    /// Allocated in Awake only when groups is non-empty; otherwise they stay null.
    /// </summary>
    Vector3[][] positions, scales;
    Quaternion[][] rotations;

    // Use this for initialization
    void Awake()
    {
        if (groups.Count <= 0) {
            return;
        }

        this.positions = new Vector3[groups.Count][];
        this.scales = new Vector3[groups.Count][];
        this.rotations = new Quaternion[groups.Count][];

        for (int i = 0; i < groups.Count; i++)
        {
            RandomizeDeco(groups[i], i);
        }
    }

    /// <summary>
    /// parentIndex picks which row of the stored arrays is filled and must be below groups.Count.
    /// </summary>
    void RandomizeDeco(GameObject parent, int parentIndex = 0) {
        int childCount = parent.transform.childCount;

        GameObject[] children = new GameObject[childCount];
        this.positions[parentIndex] = new Vector3[childCount];
        this.scales[parentIndex] = new Vector3[childCount];
        this.rotations[parentIndex] = new Quaternion[childCount];

        for (int i = 0; i < childCount; i++)
        {
            Transform child = parent.transform.GetChild(i);
            this.positions[parentIndex][i] = child.localPosition;
            this.scales[parentIndex][i] = child.localScale;
            this.rotations[parentIndex][i] = child.localRotation;
            // Every child is turned off first, so after the random pick exactly one child per
            // group is active.
            child.gameObject.SetActive(false);

            children[i] = child.gameObject;
        }

        // select one child and activate
        GameObject randomChild = children.TakeOneRandom();
        randomChild.SetActive(true);
    }
}
