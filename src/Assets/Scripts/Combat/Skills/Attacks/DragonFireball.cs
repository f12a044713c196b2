/*
 * Moves a fireball in a straight grid direction, frame by frame, until something stops it. It
 * stops on leaving the grid, reaching a reserved cell, hitting an intact dragon pillar, or
 * entering a non-walkable cell. It then spawns a hit effect, plays a fire sound and destroys
 * itself. Roll(direction, damage) starts the flight.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class DragonFireball : MonoBehaviour {
    private Vector3 dir;
    private Damage damage;
    public float speed;
    public GameObject hitEffectPrefab;
    public void Roll(NeighborMask direction, Damage damage) {
        this.damage = damage;
        var cell = Dungeon.active.grid.WorldToCell(transform.position);
        if (cell == null) {
            Debug.LogError("Could not determine cell!");
            return;
        }
        transform.parent = cell.parent;
        var destination = cell.GetNeighbor(direction);
        if (destination == null) {
            Debug.LogError("Could not determine direction!");
            return;
        }
        // Unit vector from this cell's centre to the neighbour's, so speed is in world units per
        // second; speed 4 covers 4 units each second.
        dir = (destination.ToWorld() - cell.ToWorld()).normalized;
        StartCoroutine(Roll());
    }
    private IEnumerator Roll() {
        while (true) {
            transform.Translate(dir * speed * Time.deltaTime);
            var cell = Dungeon.active.grid.WorldToCell(transform.position);
            if (cell == null) {
                break;
            }
            // Any reserver stops the fireball, but damage is dealt only when it has a Character.
            if (cell.Reserver != null) {
                var character = cell.Reserver.GetComponent<Character>();
                if (character != null) {
                    character.TakeDamage(damage);
                }
                break;
            }
            var pillar = cell.GetOccupantOfType<DragonPillarBehaviour>();
            if (pillar != null && !pillar.Destroyed) {
                pillar.ShakePillar(true);
                break;
            }
            if (!cell.Walkable) {
                break;
            }
            // Advances one step per frame.
            yield return null;
        }
        if (hitEffectPrefab != null) {
            Instantiate(hitEffectPrefab, transform.position, Quaternion.identity);
        }
        MasterAudio.PlaySound3DAtVector3(AudioParameters.FirePillar, transform.position);
        Destroy(gameObject);
    }
}
