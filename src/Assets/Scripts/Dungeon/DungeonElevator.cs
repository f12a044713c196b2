/*
 * Runs a one-time elevator exit when the attached InteractiveObject is used. It turns off
 * interaction, focuses the dungeon camera, moves and turns the player onto the elevator, parents
 * them to it, plays liftoff, waits, then shows the loading screen and exits the dungeon. Awake
 * caches components, OnEnable and OnDisable hook and unhook the use handler, and the active flag
 * blocks a second run.
 */
using UnityEngine;
using System.Collections;
using DarkTonic;
using DarkTonic.MasterAudio;
using DarkTonic.PoolBoss;
using Extensions;

public class DungeonElevator : MonoBehaviour {
	InteractiveObject obj;
	bool active;
	Animator animator;
	public AnimationParameters jumpInTrigger = AnimationParameters.ElevatorEnterTrigger;
	public AnimationParameters dropTrigger;
	public AnimationParameters liftoffTrigger;
	public string heroTransformParent = string.Empty;
	public float jumpInDuration;
	public float liftoffDuration;
	public AnimationCurve jumpInCurve;

	void Awake () {
		obj = this.GetComponent<InteractiveObject>();
		if (obj == null) {
			Debug.LogError("No interactive object attached!");
		}
		animator = GetComponent<Animator>();
		if (animator == null) {
			Debug.LogError("No animator attached!");
		}
	}

	// Use this for initialization
	void Start () {
		animator.Set(dropTrigger);
	}

	void OnEnable () {
		obj.OnUse += OnUseListener;
	}

	void OnDisable() {
		obj.OnUse -= OnUseListener;
	}

	/// <summary>
	/// Returning false rejects a use once a run has started; active is never cleared here, so each
	/// elevator lifts off only once.
	/// </summary>
	bool OnUseListener(InteractiveObject obj, GameObject user) {
		if (active) return false;
		active = true;
		StartCoroutine(Liftoff());
		return true;
	}

	IEnumerator Liftoff() {
		Interaction.Enabled = false;
		CameraMovementDungeon dCamera = Camera.main.GetComponent<CameraMovementDungeon>();
		if (dCamera != null) {
			dCamera.Focus(transform.position, Vector2.zero, 0.25f);
		}

		GameObject player = Dungeon.active.Player;

		// Play some sounds just because I can
		MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroElevatorJump, transform.position);
		MasterAudio.PlaySound3DAtVector3(AudioParameters.ElevatorShake, transform.position);

		// Step 1 - Play jumping
		Animator pAnimator = player.GetComponent<Animator>();
		if (pAnimator == null) {
			Debug.LogError("No animator found from the player!");
		}
		pAnimator.Set(jumpInTrigger);
		// Waits until the player has moved from where it stands to the elevator along jumpInCurve
		// over jumpInDuration seconds.
		yield return StartCoroutine(Utils.TranslateGameObject(player, player.transform.position, transform.position, null, jumpInCurve, jumpInDuration));
		
		CharacterMovement2 movement = player.GetComponent<CharacterMovement2>();
		if (movement == null) {
			Debug.LogError("No movement found from the player!");
		}
		Vector3 pos = new Vector3(1f, 0f, -1f);
		yield return StartCoroutine(movement.OrientCoroutine(player.transform.position + pos));

		Transform tr = null;
		// Falls back to the elevator root when no child of that name exists, so the player still
		// rides along with the liftoff animation.
		tr = transform.Find (heroTransformParent);
		if (tr == null) {
			tr = transform;
		}

		player.transform.parent = tr;
		// Step 2 - Liftoff and wait
		MasterAudio.PlaySound3DAtVector3(AudioParameters.ElevatorLiftoff, transform.position);
		animator.Set(liftoffTrigger);
		yield return new WaitForSeconds(liftoffDuration);

		// The int overload of Random.Range excludes its upper bound, so the argument is 1 to 44.
		UIManager.Show(WindowType.ScreenLoading, Random.Range(1,45));

		Dungeon.active.ExitDungeon(0);
	}
}
