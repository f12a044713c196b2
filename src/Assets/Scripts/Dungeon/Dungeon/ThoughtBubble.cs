/*
 * Shows a thought icon over a followed character. Each frame the bubble moves to the Follow target
 * plus a fixed upward offset, Show(Thought) swaps in the matching prefab from the thoughts list,
 * and the bubble destroys itself when the followed Character dies.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class ThoughtPrefab
{
	public Thought	 		though;
	public GameObject 		prefab;
	public Vector3 			offset;
	public float scale;
}

public class ThoughtBubble : MonoBehaviour 
{
	public List<ThoughtPrefab> thoughts = new List<ThoughtPrefab>();
	private Transform follow;
	/// <summary>
	/// Set from base.gameObject in Awake; within this class it shadows the inherited gameObject
	/// property.
	/// </summary>
	private GameObject gameObject;
	private GameObject thoughtGo;
	private Vector3 offset;
	private Character ch;

	public Transform Follow
	{
		get { return follow; }
		set { follow = value; }
	}

	private void Awake()
	{
		// Places the bubble 0.75 units above the followed target.
		offset = new Vector3 (0, 0.75f);
		gameObject = base.gameObject;
		// The bubble starts hidden, and Update does not run until a Show call turns it on.
		gameObject.SetActive (false);
	}

    private void Update()
    {
        if (follow != null)
        {
            setPosition(follow.transform.position);
        }
    }

	public void Show()
	{
		// Only shows again if a thought was created earlier; without one the bubble stays hidden.
		if (thoughtGo != null) {
			gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Unsubscribes on disable so that a hidden bubble is not destroyed by the character's death
	/// event.
	/// </summary>
	void OnDisable()
	{
		if (ch != null) {
			ch.OnCharacterDeath -= CharacterDeathListener;
		}
	}

	public void Show(Thought thought)
	{
		ThoughtPrefab thoughtPrefab = GetThoughtPrefab (thought);

		if (thoughtGo != null) {
			// The previous icon is destroyed even when no prefab matches, so the bubble then has
			// nothing new to display.
			Destroy (thoughtGo);
		}

		if (thoughtPrefab != null) {
			thoughtGo = Instantiate(thoughtPrefab.prefab, this.transform.position + thoughtPrefab.offset, thoughtPrefab.prefab.transform.rotation);
			thoughtGo.transform.parent = gameObject.transform;
			thoughtGo.transform.localScale = new Vector3(thoughtPrefab.scale, thoughtPrefab.scale, thoughtPrefab.scale);
			// Follow must be set before calling Show with a matching thought, because it is read
			// here without a null check.
			ch = follow.GetComponent<Character>();
			if(ch!=null)
			{
				// Removing the handler before adding it prevents a double subscription when Show
				// is called repeatedly for the same character.
				ch.OnCharacterDeath-=CharacterDeathListener;
				ch.OnCharacterDeath+=CharacterDeathListener;
			}
			gameObject.SetActive (true);
		}
	}

	private void CharacterDeathListener()
	{
		// Destroys the whole bubble, together with its parented icon, rather than just hiding it.
		Destroy (gameObject);
	}

	private ThoughtPrefab GetThoughtPrefab(Thought thought)
	{
		// Uses the first entry whose Thought matches, or returns null when there is none.
		return thoughts.Find ((p) => {
			return p.though == thought;
		});
	}

	public void Hide()
	{
		if (gameObject != null) {
			gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// The Z value is copied as well, so the bubble follows the target in all three axes.
	/// </summary>
	private void setPosition(Vector3 position)
	{
		position += offset;
		this.transform.position = new Vector3(position.x, position.y, position.z);
	}
}
