/*
 * Spins the object in local space at rotation times speed per second, but only while the linked
 * object is InWorld.
 */
using UnityEngine;

public class RotateInWorld : MonoBehaviour
{
	public Vector3 rotation;
	public float speed;
	public InteractiveObject obj;

	private void Update()
	{
		if(obj == null || !obj.InWorld) return;

		transform.Rotate(rotation * Time.deltaTime * speed, Space.Self);
	}
}
