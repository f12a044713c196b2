/*
 * An empty MonoBehaviour component with no fields or callbacks.
 */
using UnityEngine;

using DataStore2;
using Extensions;

public class DungeonPodiumBehaviour : MonoBehaviour {

}
