/*
 * Moves a thrown object to a target point and damages the first Character other than the thrower
 * whose hitbox overlaps a circle of damageRange around it during flight. If OnHit returns true,
 * the object is kept; otherwise it is destroyed on a hit or on arrival.
 */
using System.Collections;
using UnityEngine;
using System;

public class SimpleProjectile : MonoBehaviour {
    [HideInInspector] public float speed;
    [HideInInspector] public float damageRange;
    [HideInInspector] public Vector3 target;
    [HideInInspector] public AnimationCurve heightCurve;
    [HideInInspector] public Character thrower;
    public Damage damage { get; set; }
    public event Func<bool> OnHit;
    public void Throw() {
		StartCoroutine(ThrowProjectile());
    }
    private void OnDisable() {
		StopAllCoroutines();
	}
	private IEnumerator ThrowProjectile() {
		// Flight time comes from distance and speed; for example, 10 units at speed 5 gives 2
		// seconds.
		var duration = (transform.position - target).magnitude / speed;
		StartCoroutine(Utils.TranslateGameObject(gameObject, transform.position, target, heightCurve, AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f), duration));
		for (var elapsed = 0.0f;; elapsed += Time.deltaTime) {
            foreach (var character in Dungeon.active.Characters) {
                if (character == thrower) {
                    continue;
                }
                if (Utils.IntersectsCircleRect(new Circle(transform.position, damageRange), character.HitBoxWorld)) {
                    if (thrower != null) {
                        var characterCell = Dungeon.active.grid.WorldToCell(character.transform.position);
                        var throwerCell = Dungeon.active.grid.WorldToCell(thrower.transform.position);
                        // A target in a different grid room from the thrower counts as a miss, and
                        // the rest of this frame's checks are skipped while the flight goes on.
                        if (characterCell.room != throwerCell.room) {
                            character.MissedDamage();
                            break;
                        }
                    }
                    character.TakeDamage(damage);
                    if (OnHit != null && OnHit()) {
                        yield break;
                    }
                    Destroy(gameObject);
                    yield break;
                }
            }
			// This check comes after the hit scan, so an overlap on the arrival frame still
			// counts.
			if (elapsed > duration) {
				break;
			}
			yield return null;
		}
        if (OnHit != null && OnHit()) {
            yield break;
        }
		Destroy(gameObject);
	}
}
