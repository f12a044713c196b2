/*
 * Makes an interactive object a throwable that slows characters. Used on a Character that is not
 * sleeping, it plays the snowhead sound and applies a SlowModifier lasting duration seconds. It
 * then marks the object deleted.
 */
using UnityEngine;
using I2.Loc;
using DataStore;
using DarkTonic.MasterAudio;

public class SnowheadBehaviour : MonoBehaviour {

	private InteractiveObject obj;
	[SerializeField]
	private float duration = 15f;

	void Awake()
	{
		obj = GetComponent<InteractiveObject>();
		if (obj == null)
		{
			Debug.LogError("No interactive object component found!");
		}

		if (obj != null)
		{
			obj.OnUseWith += new InteractiveObject.OnDropHandler(OnUseWithListener);
		}
	}

	void OnDestroy()
	{
		if (obj != null) {
			obj.OnUseWith -= new InteractiveObject.OnDropHandler (OnUseWithListener);
		}
	}

	bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target)
	{
		Character chr = target.asCharacter();
		if (chr != null) {

			// Sleeping targets get an on-screen notice instead, and the object is not consumed.
			if (chr.Is (Character.State.Sleeping)) {
				UIManager.Show (WindowType.TopInfo, I2.Loc.ScriptLocalization.phrases.sleeping_enemies_immune);
				return false;
			}

			// The sound is skipped when no MasterAudio instance exists.
			if (MasterAudio.SafeInstance != null) {
				MasterAudio.PlaySound3DAtVector3 (AudioParameters.Snowhead, chr.transform.position);
			}
			var mod = new SlowModifier (duration, 50f, false);
			chr.ApplyModifier (mod);
			obj.deleted = true;
			return true;
		}
		return false;
	}
}
