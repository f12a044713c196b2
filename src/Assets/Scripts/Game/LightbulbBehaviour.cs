/*
 * Turns the item into a thrown lightbulb that blinds every non-hero character in the room where it
 * lands. Awake subscribes the use-with handler. When the item is used on an enabled, walkable
 * cell, the handler places it in the world, marks it deleted, plays a sound and starts LightUp.
 * LightUp hides the bulb and spawns an effect, then waits delay seconds. It then blinds the room's
 * reservers, removes the object from the world and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using TMPro;

public class LightbulbBehaviour : MonoBehaviour {
    [SerializeField]
    private GameObject spawnEffectPrefab;
    private InteractiveObject obj;
    [SerializeField]
    private float blindDuration = 5f;
    [SerializeField]
    private float delay = 1f;

    #region Unity Callbacks

    void Awake () {
        obj = GetComponent<InteractiveObject>();   
        if(obj == null) {
            Debug.LogError("InteractiveObject not found!");
        }

        obj.OnUseWith += OnUsewithListener;
	}

    void OnDestroy() {
        if(obj != null) {
            obj.OnUseWith -= OnUsewithListener;
        }
    }

    #endregion

    private bool OnUsewithListener(InteractiveObject obj, GameObject user, Target target) {
        Vector3 position = target.asPosition();
        Cell cell = Dungeon.active.grid.WorldToCell(position);
        // Off-grid, disabled or non-walkable targets reject the use, so the item is not consumed.
        if(cell == null || !cell.Enabled || !cell.Walkable) return false;
        if(obj.AddToWorld(position, false)) {
            // Snaps to the owning cell's world position rather than to the raw target point.
            transform.position = obj.Owner.ToWorld();
            obj.deleted = true;
            if(MasterAudio.SafeInstance != null) {
                MasterAudio.PlaySound3DAtVector3(AudioParameters.Lightbulb, transform.position);
            }
             
            StartCoroutine(LightUp()); 
            return true;
        }

        return false;
    }

    private IEnumerator LightUp () { 
        foreach(Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }

        if(spawnEffectPrefab != null) {
            Instantiate(spawnEffectPrefab, transform.position, transform.rotation);
        }

        yield return new WaitForSeconds(delay);

        Cell cell = Dungeon.active.grid.WorldToCell(transform.position);
        if(cell != null) {
            foreach(Cell c in cell.room.floors) {
                GameObject r = c.Reserver;
                if(r == null) continue;
                Character ch = r.GetComponent<Character>();
                // Empty floor cells and heroes are skipped, and each other reserving Character
                // gets its own BlindedModifier lasting blindDuration seconds.
                if(ch == null || ch.side == Character.Side.Heroes) continue;
                ch.ApplyModifier(new BlindedModifier(blindDuration));
            }
        }

        obj.RemoveFromWorld();
        gameObject.SetActive(false);
	}
}
