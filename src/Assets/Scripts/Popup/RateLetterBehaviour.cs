/*
 * Places a letter in the world that opens the rate-game popup when used. It registers itself with
 * the world in Awake and hides itself at Start unless the rate box conditions are met.
 */
using UnityEngine;

public class RateLetterBehaviour : MonoBehaviour
{
	private InteractiveObject obj;
	[SerializeField]
	private GameObject puffEffect;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null) {
			Debug.LogError ("No InteractiveObject attached to Letter!");
		} else {
			obj.AddToWorld(transform.position, true);
		}
	}

	void Start ()
	{
		gameObject.SetActive (PaperPlaneTools.RateBox.Instance.CheckConditionsAreMet());
	}

	void OnEnable ()
	{
		obj.OnUse += OnUseListener;
	}

	void OnDisable ()
	{
		obj.OnUse -= OnUseListener;
	}

	bool OnUseListener (InteractiveObject obj, GameObject user)
	{
		UIManager.Show (WindowType.PopupRateGame);

		if (puffEffect != null) {
			Instantiate(puffEffect, transform.position, puffEffect.transform.rotation);
		}

		// Deactivating the object also removes the use listener through OnDisable, so the letter
		// cannot be used twice.
		gameObject.SetActive (false);

		return true;
	}
}
