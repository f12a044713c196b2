/*
 * Moves the object each frame by offsets read from three curves, added to its starting world
 * position and written to localPosition. Curve time advances by speed and wraps to 0 once it
 * passes 1.
 */
using UnityEngine;

public class Translate : MonoBehaviour
{
	public AnimationCurve Tx = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve Ty = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve Tz = AnimationCurve.Linear(0, 0, 1, 1);
	public float speed;
	private float curveTime;
	private float key_x;
	private float key_y;
	private float key_z;
	private Vector3 orig_position;

	// Use this for initialization
	void Start()
	{
		// Start replaces any inspector value with 1.
		speed = 1;
		orig_position = transform.position;
		curveTime = 0f;
	}

	// Update is called once per frame
	void Update()
	{
		UpdateCurves();
		MoveObject();
	}

	void UpdateCurves()
	{
		curveTime += (Time.deltaTime * speed);
		key_x = Tx.Evaluate(curveTime);
		key_y = Ty.Evaluate(curveTime);
		key_z = Tz.Evaluate(curveTime);
		if(curveTime > 1f) { curveTime = 0; }
	}

	void MoveObject()
	{
		var newVector = new Vector3(orig_position.x + key_x, orig_position.y + key_y, orig_position.z + key_z);
		transform.localPosition = newVector;
	}
}
