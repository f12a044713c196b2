using UnityEngine;

public class Rotate : MonoBehaviour
{
	public Vector3 rotation;
	public float speed;

	// Update is called once per frame
	void Update()
	{
		transform.Rotate(rotation * Time.deltaTime * speed);
	}
}
