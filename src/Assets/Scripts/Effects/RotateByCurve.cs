/*
 * Sets the local rotation each frame to the starting world Euler angles plus values from three
 * curves sampled at a running time. Time starts at offset and advances by speed. Start sets every
 * curve to loop, so the rotation repeats with the curves' period.
 */
using UnityEngine;

public class RotateByCurve : MonoBehaviour
{

	public AnimationCurve Rx = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve Ry = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve Rz = AnimationCurve.Linear(0, 0, 1, 1);
	private Quaternion rot = Quaternion.identity;
	public float speed;
	public float offset;
	private float curveTime;
	private float key_x;
	private float key_y;
	private float key_z;
	private Vector3 orig_rotation;

	void Start()
	{
		orig_rotation = transform.rotation.eulerAngles;
		// A nonzero offset starts the rotation partway through the loop.
		curveTime = offset;
		Rx.preWrapMode = Rx.postWrapMode = Ry.preWrapMode = Ry.postWrapMode = Rz.preWrapMode = Rz.postWrapMode = WrapMode.Loop;
	}

	void Update()
	{
		UpdateCurves();
		RotateObject();
	}

	void UpdateCurves()
	{
		curveTime += (Time.deltaTime * speed);
		key_x = Rx.Evaluate(curveTime);
		key_y = Ry.Evaluate(curveTime);
		key_z = Rz.Evaluate(curveTime);
	}

	void RotateObject()
	{
		Vector3 newTarget = new Vector3(orig_rotation.x + key_x, orig_rotation.y + key_y, orig_rotation.z + key_z);
		rot = Quaternion.Euler(newTarget);
		transform.localRotation = rot;
	}
}
