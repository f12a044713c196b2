/*
 * While enabled, listens for the movement component entering a cell and triggers each non-empty
 * cell with this game object.
 */
using UnityEngine;

public class ItemGrabberBehaviour : MonoBehaviour
{
	private CharacterMovement2 movement;

	// Use this for initialization
	void Awake ()
	{
		movement = GetComponent<CharacterMovement2>();
		if (movement == null)
		{
			Debug.LogError("No movement script attached");
		}
	}

	void OnEnable ()
	{
		movement.OnCellEntered += OnCellEnteredListener;
	}

	void OnDisable ()
	{
		if (movement != null)
			movement.OnCellEntered -= OnCellEnteredListener;
	}

	void OnCellEnteredListener (Cell cell, MovementArgs args)
	{
		// Null or empty cells are ignored, so only occupied cells receive the trigger.
		if (cell != null && !cell.IsEmpty)
		{
			cell.Trigger(this.gameObject);
		}
	}
}
