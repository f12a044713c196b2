/*
 * Lets the pickaxe item break an unbroken breakable obstacle. On use-with, it places itself in the
 * world at the target's cell and marks itself deleted. It then hides its renderers, spawns an
 * optional effect and, after delay seconds, breaks the obstacle as an explosion. A random roll
 * against the sheet's drop chance may also throw a random item at that spot.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class PickaxeBehaviour : MonoBehaviour {
    private InteractiveObject obj;
    [SerializeField]
    private GameObject spawnEffectPrefab;
    [SerializeField]
    private float delay = 1f;

    #region Unity Callbacks

    void Awake() {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No interactive object attached!");
        }
    }

    void OnEnable () {
        obj.OnUseWith += OnUseWithListener;
    }

    void OnDisable () {
        obj.OnUseWith -= OnUseWithListener;
    }

    #endregion

    private bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target) {
        InteractiveObject targetObj = target.asInteractiveObj();
        // The target's owning cell is required, because its world position is where the pickaxe is
        // placed.
        if(targetObj == null || targetObj.Owner == null) return false;
        BreakableObstacleBehaviour breakableObstacle = targetObj.GetComponent<BreakableObstacleBehaviour>();
        if(breakableObstacle == null) return false;
        IBreakable breakable = breakableObstacle.GetComponent<IBreakable>();
        if(breakable == null || breakable.Broken) return false;
        Vector3 position = targetObj.Owner.ToWorld();
        // The pickaxe commits only if AddToWorld accepts the position. Otherwise the use fails and
        // nothing breaks. On success, it snaps to the cell that now owns it.
        if(obj.AddToWorld(position, false)) {
            transform.position = obj.Owner.ToWorld();
            obj.deleted = true;
            StartCoroutine(Break(breakable));
            // For example, a drop chance of 0.25 throws an item on roughly a quarter of successful
            // uses.
            if(Random.Range(0f, 1f) < SheetUtils.pickaxeItemDropChance()) {
                Dungeon.active.ThrowRandomItem(transform.position);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// The renderers hide at once, while the break itself waits delay seconds, so the effect plays
    /// before the obstacle changes.
    /// </summary>
    private IEnumerator Break (IBreakable breakable) {
        foreach(Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }

        if(spawnEffectPrefab != null) {
            Instantiate(spawnEffectPrefab, transform.position, transform.rotation);
        }

        yield return new WaitForSeconds(delay);
        if(breakable != null) {
            breakable.Break(HitType.Explosion);
        }
    }
}
