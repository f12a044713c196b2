/*
 * Applies an attribute change for a limited time. Apply wraps the modifier in an Effect, adds it
 * to the target and attaches an optional visual. It then starts a timer that, after duration
 * seconds, removes the effect and visual and calls DeInit.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class StatsModifier : Modifier
{
	public float duration;
	public string message;
	public AttributeModifier modifier;
	public GameObject effectPrefab;
	public AudioParameters audio;

	private GameObject effectGo;
	private Effect effect;

	public override bool Apply()
	{
		if (modifier == null)
		{
			Debug.LogError ("No modifier assigned!");
		}
		
		effect = new Effect();
		effect.Add(modifier);

		MasterAudio.PlaySound3DAtVector3 (audio, target.transform.position);
		UIManager.Show(WindowType.TopInfo, message);

		if (effectPrefab != null)
		{
			effectGo = GameObject.Instantiate(effectPrefab, target.transform.position, Quaternion.identity);
			effectGo.transform.parent = target.transform;
		}

		target.AddEffect(effect);

		// The coroutine runs on the target character, because this modifier is not a
		// MonoBehaviour, so the timer lives with that character.
		target.StartCoroutine(RemoveEffect());

		return true;
	}

	IEnumerator RemoveEffect()
	{
		yield return new WaitForSeconds(duration);
		target.RemoveEffect(effect);

		if (effectGo != null)
		{
			GameObject.Destroy(effectGo);
		}

		DeInit();
	}
}
