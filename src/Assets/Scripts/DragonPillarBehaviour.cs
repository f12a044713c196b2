/*
 * Runs a breakable pillar that blocks its obstacle cell until its health runs out. Each hit swaps
 * the static model for a temporary shake prefab, and hits are ignored until the shake and its post
 * delay finish. At zero health the cell is unblocked at once. The break animation then waits for
 * any running shake before hiding the object.
 */
using UnityEngine;
using System.Collections;

/*
 * Coordinates the emergence, destruction, and interactions with a pillar obstacle and its 
 * world dragon object.
 */

[RequireComponent(typeof(ObstacleBehaviour))]
public class DragonPillarBehaviour : MonoBehaviour, IBreakable {

	private ObstacleBehaviour obstacle;

	// gameobject references
	public GameObject staticGo;
	public GameObject shakePrefab;
	public GameObject breakPrefab;
	public GameObject puffPrefab;
	public GameObject dragonHitEffectPrefab;
	private GameObject pillar;

	public int health = 10;

	// timing vars
	public float shakeDuration = 0.3f;
	public float shakePostDelay = 0.5f;
	public float breakDuration = 3f;
	public Vector3 puffOffset = new Vector3(0, 0.5f, 0);

	private bool destroyed = false;
	private bool shaking = false;

	public bool Destroyed { get { return destroyed; } }

	// Use this for initialization
	void Awake () {
		obstacle = GetComponent<ObstacleBehaviour>();
		if (obstacle == null) {
			Debug.LogError ("No obstacle behaviour found!");
		}

		if (staticGo == null) {
			Debug.LogError ("No static gameobject assigned!");
		}

		if (shakePrefab == null) {
			Debug.LogError ("No shake prefab assigned!");
		}

		if (breakPrefab == null) {
			Debug.LogError ("No break prefab assigned!");
		}

		// The pillar starts out blocking its cell.
		obstacle.SetBlocked (true);
	}

	/// <summary>
	/// On reactivation this clears any leftover shake instance and re-hides a destroyed pillar.
	/// Otherwise it makes sure the static model is showing again.
	/// </summary>
	void OnEnable() {
		shaking = false;
		if (pillar != null) {
			Destroy (pillar);
		}
		if (destroyed) {
			gameObject.SetActive (false);
		} else {
			if (!staticGo.activeSelf)
				staticGo.SetActive (true);
		}
	}

	/// <summary>
	/// Unblocking happens at once, before the coroutine runs, so movement can pass during the break
	/// animation.
	/// </summary>
	public void DestroyPillar() {
		if (destroyed)
			return;

		destroyed = true;
		obstacle.SetBlocked (false);
		StartCoroutine (DestroyPillarCoroutine ());
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3 (AudioParameters.BashRumble, transform.position);
	}

	public void ShakePillar(bool dragonHit = false) {

		if (destroyed || shaking)
			return;

		StartCoroutine (ShakePillar (shakeDuration, shakePostDelay, dragonHit));
	}

	/// <summary>
	/// With health 10, ten counted hits destroy the pillar. Hits landing while shaking are dropped
	/// entirely and do not lower health.
	/// </summary>
	public void TakeDamage() {
		if(destroyed || shaking) return;
		health--;
		if (health <= 0)
			DestroyPillar ();
		else
			ShakePillar ();
	}

	public bool Broken {
		get { return destroyed; }
	}

	public void Break(HitType type = HitType.Normal) {
		TakeDamage ();
	}

	/// <summary>
	/// The static model is hidden one frame after the shake prefab spawns. Subtracting deltaTime
	/// from the wait offsets that frame. Shaking stays true through postDelay, which sets the
	/// minimum gap between counted hits.
	/// </summary>
	IEnumerator ShakePillar(float duration, float postDelay, bool dragonHit) {
		shaking = true;
		pillar = Instantiate (shakePrefab, transform.position, transform.rotation);
		pillar.transform.parent = transform;


		if (dragonHit && dragonHitEffectPrefab != null) {
			Instantiate (dragonHitEffectPrefab, transform.position, Quaternion.identity * Quaternion.Euler (0, 180, 0));
		} else if (puffPrefab != null) {
			Instantiate (puffPrefab, transform.position + puffOffset, Quaternion.identity);
		}

		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3 (AudioParameters.MiniRumbleA, transform.position);

		// kill static go
		yield return null;
		staticGo.SetActive (false);

		// wait
		yield return new WaitForSeconds (duration - Time.deltaTime);
		staticGo.SetActive (true);
		yield return null;

		Destroy (pillar);
		yield return new WaitForSeconds (postDelay);
		shaking = false;
	}



	IEnumerator DestroyPillarCoroutine() {
		while (shaking) {
			yield return null;
		}
		// Kept in a local rather than the pillar field, so OnEnable does not destroy it; being
		// parented, it is deactivated along with this object.
		GameObject pillar = Instantiate (breakPrefab, transform.position, transform.rotation);
		pillar.transform.parent = transform;

		// kill static go
		yield return null;
		staticGo.SetActive (false);

		// wait
		yield return new WaitForSeconds (breakDuration);

		// disable
		gameObject.SetActive (false);
	}
}
