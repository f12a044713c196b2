/*
 * Adds particle visuals to the SimpleProjectile on the same object. Awake starts a sequence that
 * spawns the spawn effect, waits spawnDelay, then stops it and spawns the fly effect. When the
 * projectile raises OnHit, the listener spawns the hit effect and stops and clears the fly effect.
 * It then destroys the object after destroyDelay. The listener is attached in OnEnable and
 * detached in OnDisable.
 */
using System.Collections;
using UnityEngine;

public class ParticleProjectile : MonoBehaviour {
    private SimpleProjectile projectile;
    public GameObject spawnParticlePrefab;
    public GameObject flyParticlePrefab;
    public GameObject hitParticlePrefab;
    public float spawnDelay = 0.25f;
    public float destroyDelay = 1.0f;
    private ParticleSystem spawnPs;
    private ParticleSystem flyPs;
    private void Awake() {
		projectile = GetComponent<SimpleProjectile>();
		if (projectile == null) {
			Debug.LogError("No simple projectile found!");
			
		}
        // Started in Awake, so the spawn-and-fly sequence runs once per object lifetime, not on
        // each enable.
        StartCoroutine(Projectile());
    }
	private void OnEnable() {
		if (projectile != null) {
			// Awake runs before OnEnable, so projectile is already looked up when the first
			// subscription happens.
			projectile.OnHit += OnHitListener;

		}

	}
	private void OnDisable() {
		if (projectile != null) {
			projectile.OnHit -= OnHitListener;
		}
    }
    private bool OnHitListener() {
        if (hitParticlePrefab != null) {
            var hitEffect = Instantiate(hitParticlePrefab, transform.position, transform.rotation);
            // Effects are parented to the projectile so they move with it and are destroyed along
            // with it.
            hitEffect.transform.parent = transform;
        }
		if (flyPs != null) {
			flyPs.Stop();
			flyPs.Clear();
        }
        StartCoroutine(DelayedDestroy());
        return true;

	}
    private IEnumerator DelayedDestroy() {
        yield return new WaitForSeconds(destroyDelay);
        Destroy(gameObject);
    }
    private IEnumerator Projectile() {
        if (spawnParticlePrefab != null) {
            var spawnGo = Instantiate(spawnParticlePrefab, transform.position, transform.rotation);
            spawnGo.transform.parent = transform;
			spawnPs = spawnGo.GetComponent<ParticleSystem>();
			if (spawnPs == null) {
				// A spawn prefab with no ParticleSystem ends the sequence here, so no fly effect
				// is created.
				yield break;
            }
			yield return new WaitForSeconds(spawnDelay);
		}
        if (flyParticlePrefab != null) {
			// spawnPs is set only when a spawn prefab was given, so this is skipped otherwise.
			if (spawnPs != null) {
				spawnPs.Stop();
				spawnPs.Clear();
			}
            var flyGo = Instantiate(flyParticlePrefab, transform.position, transform.rotation);
            flyGo.transform.parent = transform;
			flyPs = flyGo.GetComponent<ParticleSystem>();
            if (flyPs == null) {
                yield break;
            }
		}
    }
}
