/*
 * Makes a thrown pebble break rune-breakable occupants of its target cell and notify characters.
 * While the pebble is enabled, the use-with handler places it on an enabled cell, hides it and
 * spawns an effect. It breaks any unbroken IRuneBreakable there, after delay seconds if an enabled
 * InteractiveObject shares the cell. It then plays a sound, calls PebbleUsed on each character and
 * removes the pebble from the world.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class PebbleBehaviour : MonoBehaviour {
    private InteractiveObject obj;

    public float delay;
    public GameObject spawnEffectPrefab;

    #region Unity Callbacks

    void Awake () {
        obj = GetComponent<InteractiveObject>();
        if(obj == null) {
            Debug.LogError("No interactive object attached!");
        }
	}

    void OnEnable() {
        obj.OnUseWith += OnUseWithListener;
    }

    void OnDisable() {
        obj.OnUseWith -= OnUseWithListener;
    }

    #endregion

    private bool OnUseWithListener(InteractiveObject obj, GameObject user, Target target) { 
        Cell cell = Dungeon.active.grid.WorldToCell(target.position);
        // Only an enabled grid cell is required here; walkability is not checked.
        if(cell == null || !cell.Enabled) return false;
        if(!obj.AddToWorld(target.position, false)) return false;
        obj.deleted = true;
        
        transform.position = target.position;

        foreach(Renderer r in GetComponentsInChildren<Renderer>()) {
            r.enabled = false;
        }

        Instantiate(spawnEffectPrefab, target.position, Quaternion.identity);

        IRuneBreakable breakable = cell.GetOccupantOfType<IRuneBreakable>();
        if(breakable != null && !breakable.Broken) {
            InteractiveObject interactiveObject = cell.GetOccupantOfType<InteractiveObject>();
            if(interactiveObject != null && interactiveObject.enabled) {
                // The delayed break is started on the occupant's InteractiveObject rather than on
                // this pebble, so the wait runs on that object.
                interactiveObject.StartCoroutine(Break(breakable));
            }
            else {
                breakable.Break(HitType.Rune); 
            }
        }

        if(MasterAudio.SafeInstance != null) {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.PebbleDrop, 
            transform.position);
        } 
            
        foreach(Character ch in Dungeon.active.Characters) {
            if(ch == null) continue;
            ch.PebbleUsed(cell);
        }
        // The pebble leaves the world in this same call, while a delayed Break may still be
        // pending.
        obj.RemoveFromWorld();
        return true; 
    }

    private IEnumerator Break(IRuneBreakable breakable) {
        yield return new WaitForSeconds(delay);
        if(breakable != null) {
            breakable.Break(HitType.Rune);
        }
    }
}
