/*
 * Holds an inspector-set ConsumableType, which defaults to None.
 */
using UnityEngine;

public class ConsumableBehaviour : MonoBehaviour 
{
	public ConsumableType type = ConsumableType.None;
}
