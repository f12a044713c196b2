/*
 * On start, a coroutine moves the object from its own position to its parent's position over
 * duration seconds. An object with no parent stays put.
 */
using UnityEngine;

public class MoveToParent : MonoBehaviour
{
	public float duration;
	
	private void Start()
	{
		if (base.transform.parent != null)
		{
			base.StartCoroutine(Utils.TranslateGameObject(base.gameObject, base.gameObject.transform.position, base.transform.parent.position, null, null, this.duration));
		}
	}
}
