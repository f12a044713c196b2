/*
 * Shows the message, grants value experience to the target, and parents an optional effect to the
 * target. Nothing is scheduled for removal.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class XPBoostModifier : Modifier
{
	public int value;
	public string message;
	public GameObject effectPrefab;

	public override bool Apply()
	{
		UIManager.Show(WindowType.TopInfo, message);
		target.AddXP(value);

		if (effectPrefab != null)
		{
			GameObject go = GameObject.Instantiate(effectPrefab, target.transform.position, Quaternion.identity);
			go.transform.parent = target.transform;
		}
		return false;
	}
}
