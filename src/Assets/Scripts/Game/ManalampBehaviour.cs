/*
 * Turns the object into a one-shot mana source. When used, it tops up a Character user's mana by
 * manaReserve if below the maximum and sends an optional trail from the lamp to the user. It then
 * stops its particles and marks itself used, so later uses return false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ManalampBehaviour : MonoBehaviour {
    private InteractiveObject obj;
    private ParticleSystem ps;

    public GameObject particleGo;
    public float manaReserve = 10f;
    public float manatrailDuration = 1f;
    public GameObject manaTrailPrefab;
    public bool used;

    #region Unity Callbacks
    void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("The object must have an InteractiveObject script attached!");
        }
        // The lamp registers itself in the world at its own position when it wakes.
        obj.AddToWorld(transform.position, true);

        if(particleGo != null) {
            ps = particleGo.GetComponent<ParticleSystem>();
        }
    }

	void OnEnable () {
		obj.OnUse += OnUseListener;
	}

	void OnDisable () {
		obj.OnUse -= OnUseListener;
	}
    #endregion

    bool OnUseListener (InteractiveObject obj, GameObject user) {
        if(used) return false;
        Character ch = user.GetComponent<Character>();
        if(ch != null && ch.mana < ch.manaMax) {
            ch.ReplenishMana(manaReserve);
        }

        if(manaTrailPrefab != null && ch != null) {
            StartCoroutine(ManaTrail(ch.gameObject));
        }

        // This is set even when the user has no Character or already has full mana, so any first
        // use spends the lamp.
        used = true;
        if(ps != null) {
            ps .Stop();
        }
        return true;
    }

    /// <summary>
    /// The target position is captured when the coroutine starts. The trail moves from the lamp to
    /// that point over manatrailDuration seconds and is then destroyed.
    /// </summary>
    private IEnumerator ManaTrail (GameObject target) {
        GameObject manatrail = Instantiate(manaTrailPrefab, transform.position, Quaternion.identity);
        yield return StartCoroutine(Utils.TranslateGameObject(manatrail, transform.position, target.transform.position, null, null, manatrailDuration));
        Destroy(manatrail);
    }
}
