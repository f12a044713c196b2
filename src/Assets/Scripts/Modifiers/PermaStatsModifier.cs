/*
 * Permanently raises one attribute. It plays a sound and shows "+1" with the localized term for
 * message in upper case. It then adds the modifier to the target as a level-up attribute and
 * attaches an optional effect under the target. No removal is scheduled.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

public class PermaStatsModifier : Modifier
{
	public AttributeModifier modifier;
	public string message;
	public GameObject effectPrefab;
	public AudioParameters audio;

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
		UIManager.Show(WindowType.TopInfo, "+1 " + I2.Loc.ScriptLocalization.Get (string.Format ("terms/{0}", message)).ToUpper());

		target.AddLevelUpAttribute (modifier);

		if (effectPrefab != null)
		{
			GameObject go = GameObject.Instantiate(effectPrefab, target.transform.position, Quaternion.identity);
			go.transform.parent = target.transform;
		}

		return false;
	}
}
