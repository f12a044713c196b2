/*
 * When the exit object is used, this plays the active dungeon's player jumping along a curve
 * toward the exit's position, then tells the dungeon to exit. Awake registers the
 * InteractiveObject in the world and blocks its owner. OnEnable and OnDisable attach and detach
 * the use handler. During the exit, the player's Character also gets an immunity handler that
 * always answers true, and it is removed only in OnDisable.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using Extensions;

public class DungeonExitBehaviour : MonoBehaviour {

	private Character character;
	private InteractiveObject obj;

    public float jumpDuration;
    public AnimationCurve jumpCurve;

	// Use this for initialization
	void Awake () {
		obj = GetComponent<InteractiveObject>();
		if (obj == null) {
			Debug.LogError("The object must have an InteractiveObject script attached!");
		}

		obj.AddToWorld(transform.position, true);
		obj.Owner.SetBlocked(true);

	}

	void OnEnable() {
		// Awake runs before OnEnable, so obj is already cached when the use handler is attached.
		obj.OnUse += new InteractiveObject.OnUseHandler(OnUseListener);
	}

	void OnDisable() {
		// Removing a freshly built delegate works because delegates compare equal by target and
		// method.
		obj.OnUse -= new InteractiveObject.OnUseHandler(OnUseListener);
		if (character != null) {
			character.OnImmunityCheck -= new Character.OnImmunityEventHandler (OnImmunityCheckListener);
		}
	}

	private bool OnUseListener(InteractiveObject obj, GameObject user) {
		StartCoroutine (ExitDungeon ());
		return true;
	}

	IEnumerator ExitDungeon() {

		GameObject player = Dungeon.active.Player;

		character = player.GetComponent<Character> ();
		if (character != null) {
			character.OnImmunityCheck += new Character.OnImmunityEventHandler (OnImmunityCheckListener);
		}

		if (character.IsAny (Character.State.Uber)) {
			character.RemoveState (Character.State.Uber);
		}

		// Disable behaviour.
		CharacterBehaviour cb = player.GetComponent<CharacterBehaviour>();
		// The behaviour is switched off and is not switched back on anywhere in this class.
		if(cb != null) cb.enabled = false;

		CharacterMovement2 movement = player.GetComponent<CharacterMovement2>();

		if(movement != null) {
			// The orientation coroutine runs on this component at the same time as the jump loop
			// below.
			StartCoroutine(movement.OrientCoroutine(transform.position));
		}

		Animator animator = player.GetComponent<Animator>();

		if(animator != null) {
			animator.Set(AnimationParameters.JumpBTrigger);
		}

		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroEffort, Dungeon.active.Player.transform.position);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.JumpToHole, Dungeon.active.Player.transform.position);

		Vector3 startPos = player.transform.position;
		float elapsed = 0;
		
		// With jumpDuration 1 and a curve value of 0.5 at t = 0.5, the player sits halfway between
		// startPos and the exit. The last position applied uses a t below 1. If jumpDuration is 0
		// or less, the loop is skipped and the exit happens with no movement.
		while(elapsed < jumpDuration) {
			
			// Get our normalized co-ordinate in time.
			float t = Mathf.Clamp01(elapsed/jumpDuration);
			
			// Evaluate along the animation curve the magnitude of the hop offset.
			float zOffset = jumpCurve.Evaluate(t);
			
			// Lerp the position
			Vector3 p = startPos + (zOffset * (transform.position - startPos));
			
			// Update transform.
			player.transform.position = p;
			
			// Yield.
			yield return null;
			
			// Update elapsed time.
			elapsed += Time.deltaTime;	
			
		}
		
		Dungeon.active.ExitDungeon(true);

	}

	/// <summary>
	/// Attached in ExitDungeon and stays attached until the component is disabled.
	/// </summary>
	private bool OnImmunityCheckListener() {
		return true;
	}
}
