/*
 * Randomizes the object's transform once when it wakes and then removes itself. It may deactivate
 * the object. It then flips and scales the object at random, rotates it by a free or stepped
 * random angle about an axis, adjusts its world yaw and offsets its local position. Awake captures
 * the local scale, position and rotation before Rotate builds every change from them.
 */
using System;
using UnityEngine;

public class RotateOnAwake : MonoBehaviour
{
	#region Inspector Variables

	public Vector3 rotation = Vector3.up;
	public float amount = 360f;

	public bool step;

	public bool flipX;
	public bool flipY;
	public bool flipZ;
	public float flipChange = 0.5f;

	public bool randomScale;
	public float minScale;
	public float maxScale = 1f;
	public bool orientToWorldY;
	public float yWorldOrientation = 0;
	public GameObject yRotationCopyTarget;

	/// <summary>
	/// Probability from 0 to 1 that the object is deactivated on wake; a value of 0 never
	/// deactivates it.
	/// </summary>
	public float disableChance;

	public Vector2 xOffsetRange = Vector2.zero;
	public Vector2 yOffsetRange = Vector2.zero;
	public Vector2 zOffsetRange = Vector2.zero;

	#endregion

	#region Private Variables

	private Vector3 origScale = Vector3.zero;
	private Vector3 origPosition = Vector3.zero;
	private Quaternion origRotation = Quaternion.identity;

	#endregion

	private void Awake()
	{
		// Disable randomly
		if(disableChance > 0 && UnityEngine.Random.Range(0f, 1f) < disableChance)
		{
			gameObject.SetActive(false);
		}

		origScale = transform.localScale;
		origPosition = transform.localPosition;
		origRotation = transform.localRotation;

		Rotate(origScale, origPosition, origRotation);
		// Removing only this component leaves the randomized transform in place and keeps it from
		// running again.
		Destroy(this);
	}

	private void Rotate(Vector3 origScale, Vector3 origPosition, Quaternion origRotation)
	{
		//flip axies
		Vector3 flipScale = new Vector3(
			flipX ? (UnityEngine.Random.Range(0f, 1f) < flipChange ? -origScale.x : origScale.x) : origScale.x,
			flipY ? (UnityEngine.Random.Range(0f, 1f) < flipChange ? -origScale.y : origScale.y) : origScale.y,
			flipZ ? (UnityEngine.Random.Range(0f, 1f) < flipChange ? -origScale.z : origScale.z) : origScale.z);
		// Each flagged axis is negated with probability flipChange; the other axes keep the
		// original scale.
		transform.localScale = flipScale;

		//randomly scale
		if(randomScale)
		{
			transform.localScale *= UnityEngine.Random.Range(minScale, maxScale);
		}

		//do rotations
		amount = Mathf.Clamp(amount, 0, 360); ;
		Quaternion newRotation = origRotation;
		if(step)
		{
			// Stepped mode picks a whole multiple of amount: with amount 90, Range(0, 4) returns 0
			// to 3, giving 0°, 90°, 180° or 270° about the rotation axis.
			newRotation *= Quaternion.Euler(rotation * amount * UnityEngine.Random.Range(0,
				Mathf.FloorToInt(360 / amount)));
		}
		else
		{
			// Free mode picks any angle from 0 up to amount.
			newRotation *= Quaternion.Euler(rotation * UnityEngine.Random.Range(0f, amount));
		}

		transform.localRotation = newRotation;

		if(orientToWorldY)
		{
			// Only world Y is replaced; world X and Z from the random rotation are kept.
			Vector3 eulers = transform.rotation.eulerAngles;
			eulers.y = yWorldOrientation;
			transform.rotation = Quaternion.Euler(eulers);
		}

		if(yRotationCopyTarget != null)
		{
			// Gives the target this object's world yaw while keeping the target's own X and Z.
			Vector3 eulers = yRotationCopyTarget.transform.rotation.eulerAngles;
			eulers.y = transform.rotation.eulerAngles.y;
			yRotationCopyTarget.transform.rotation = Quaternion.Euler(eulers);
		}

		//do offsets
		Vector3 offset = new Vector3(UnityEngine.Random.Range(xOffsetRange.x, xOffsetRange.y),
			UnityEngine.Random.Range(yOffsetRange.x, yOffsetRange.y),
			UnityEngine.Random.Range(zOffsetRange.x, zOffsetRange.y));
		// Each offset is random within its range from x to y and is added to the original local
		// position, not the current one.
		transform.localPosition = origPosition + offset;
	}
}
