/*
 * Drives a wall-mounted trap that charges a projectile and launches it in a fixed direction, where
 * it damages the first living character it touches. Restoring saved trap data runs InitializeTrap.
 * That method picks the wall cell and the facing, spawns the wall model and caches its animator,
 * and OnEnable then mounts a bullet as a child of that wall. Fire starts FireBullet, which waits,
 * triggers the animation, hands the mounted bullet to a MoveBullet coroutine and mounts a
 * replacement after bulletInterval. The active flag is shared by Fire, FireBullet and OnDisable,
 * so Fire ignores calls while a cycle is in progress.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using DarkTonic.MasterAudio;
using Random = UnityEngine.Random;
using DataStore;
using DataStore2;

public class WallFrogBehaviour : MonoBehaviour, Originator<ITrapData>
{
    public GameObject bulletPrefab;
    public GameObject wallPrefab;
    public GameObject hitPrefab;
    public float bulletSpeed;
    public float bulletInterval;
    public float bulletDelay;
    public float bulletRadius;
    public float preDelay;
    public Vector3 bulletSpawnOffset;
    public AnimationParameters animationTrigger;

    /// <summary>
    /// True from the start of FireBullet until the replacement bullet has been mounted.
    /// </summary>
    public bool Firing { get { return active; } }
    public Vector3 Direction { get { return direction; } }

    private InteractiveObject obj;
    private Animator wallAnimator;
    /// <summary>
    /// Default facing, used until InitializeTrap derives it from the trap and wall cells.
    /// </summary>
    private Vector3 direction = Vector3.up;
    private Dice dice;

    private bool active;
    /// <summary>
    /// The mounted projectile that has not been launched yet; it becomes null the moment it is
    /// launched.
    /// </summary>
    private GameObject bullet;
    /// <summary>
    /// The most recently launched projectile, kept so OnDisable can remove it mid-flight.
    /// </summary>
    private GameObject firedBullet;
    private GameObject wall;
    /// <summary>
    /// MoveBullet leaves this cell out of its obstruction test, so the bullet can leave the wall
    /// cell it starts in.
    /// </summary>
    private Cell wallCell;

    void Awake()
    {
        obj = GetComponent<InteractiveObject>();
        if (obj == null)
        {
            Debug.LogError("No interactive object component found!");
        }
        if (bulletPrefab == null)
        {
            Debug.LogError("No bulletPrefab assgined!");
        }
        if (wallPrefab == null)
        {
            Debug.LogError("No wallPrefab assgined!");
        }
    }

    /// <summary>
    /// Restoring state is what configures the trap: the saved parameters value chooses how the
    /// direction is found.
    /// </summary>
    void Originator<ITrapData>.SetMemento(Memento<ITrapData> memento)
    {
        var data = memento.GetState();
        InitializeTrap(data.parameters);
    }

    void Originator<ITrapData>.CreateMemento(Memento<ITrapData> memento)
    {
        
    }

    void InitializeTrap(int parameters)
    {
        var trapCell = Dungeon.active.grid.WorldToCell(transform.position);

        // Set dmg dice
        var query = Query.Create("Trap_cnf", name.Replace("(Clone)", string.Empty));
        // The damage dice come from the "Trap_cnf" entry keyed by the object name with Unity's
        // "(Clone)" suffix removed, so spawned copies share their prefab's entry.
        dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")));

        // Random or predefined direction?
        if (parameters <= 0 && trapCell.IsType(Cell.Type.Wall))
        {
            // Random direction
            wallCell = trapCell;
            // If parameters is zero or less and the trap sits in a wall, the trap's own cell
            // becomes the wall cell. The first floor cell among its major neighbours becomes the
            // cell the bullet heads toward.
            trapCell = wallCell.GetMajorNeighbors().FirstOrDefault(c => c.IsType(Cell.Type.Floor));
        }
        else
        {
            // Predefined direction
            var mask = (NeighborMask)parameters;
            // Otherwise parameters is cast to a NeighborMask, the neighbour in that direction is
            // the wall, and the trap cell stays the target.
            wallCell = trapCell.GetNeighbor(mask);
        }

        if (wallCell == null)
        {
            Debug.LogError("Could not determine wall cell!");
            // Without a wall cell no wall is created, so wall stays null and OnEnable never mounts
            // a bullet.
            return;
        }

        // Instantiate wall
        wall = Instantiate(wallPrefab, wallCell.ToWorld(), Quaternion.identity);
        wall.transform.parent = transform;
        // Points from the wall toward the trap cell. For example, a wall at (0,0,0) and a trap at
        // (0,0,1) give (0,0,1).
        direction = (trapCell.ToWorld() - wallCell.ToWorld()).normalized;
        // Makes the wall's forward axis equal to direction, and FireBullet later uses that axis as
        // the flight direction.
        wall.transform.rotation = Quaternion.LookRotation(direction);
        // Passing true also searches inactive children.
        wallAnimator = wall.GetComponentsInChildren<Animator>(true).FirstOrDefault();
        if (wallAnimator == null)
        {
            Debug.LogError("No animator attached to any of the children!");
        }
    }


    void OnEnable()
    {
        // Before InitializeTrap has run there is no wall to mount on. After it has run,
        // re-enabling remounts the bullet that OnDisable destroyed.
        if (wall != null)
        {
            // Remount bullet
            CreateBullet();
        }
    }

    void OnDisable()
    {
        // Clearing the flag lets Fire start a fresh cycle after the component is enabled again.
        active = false;
        if (bullet != null)
        {
            DestroyBullet(bullet);
        }
        DestroyBullet(firedBullet);
    }

    public void Fire()
    {
        if (active)
        {
            return;
        }
        StartCoroutine(FireBullet());
    }

    void CreateBullet()
    {
        // Any existing mounted bullet is replaced, so only one hangs on the wall at a time.
        if (bullet != null)
        {
            DestroyBullet(bullet);
        }
        bullet = Instantiate(bulletPrefab);
        bullet.transform.parent = wall.transform;
        // The offset is in the wall's local space, so it turns with the wall.
        bullet.transform.localPosition = bulletSpawnOffset;

        // Play sound
        MasterAudio.PlaySound3DFollowTransform(AudioParameters.WallFrogFireball, bullet.transform);
    }

    IEnumerator FireBullet()
    {
        active = true;

        // Delay
        if (preDelay > 0)
        {
            yield return new WaitForSeconds(preDelay);
        }

        // Play animation
        if (wallAnimator != null)
        {
            wallAnimator.Set(animationTrigger);
        }

        // Charging
        yield return new WaitForSeconds(bulletDelay);

        // Move the bullet
        MasterAudio.PlaySound3DAtVector3(AudioParameters.WallFrogShoot, transform.position);
        // Ownership moves to firedBullet so that a later CreateBullet cannot destroy the
        // projectile in flight through the mounted slot.
        firedBullet = bullet;
        bullet = null;
        // The flight direction is captured once at launch.
        StartCoroutine(MoveBullet(firedBullet, wall.transform.forward));

        // Next
        yield return new WaitForSeconds(bulletInterval);
        // A full cycle lasts preDelay + bulletDelay + bulletInterval seconds, and only after that
        // can Fire succeed again.
        CreateBullet();
        active = false;
    }

    IEnumerator MoveBullet(GameObject bullet, Vector3 dir)
    {
        var tr = bullet.transform;
        // Comparing squared distances avoids a square root. For example, a radius of 0.5 gives a
        // threshold of 0.25.
        float sqrRadius = bulletRadius * bulletRadius;
        while (true)
        {
            // Bullet destroyed?
            if (tr == null)
            {
                // Unity's null check turns true once the bullet is destroyed elsewhere, for
                // example by OnDisable. The coroutine then ends without spawning a hit effect.
                yield break;
            }

            // Movement is frame-rate independent: bulletSpeed units per second scaled by the frame
            // time.
            tr.position += dir * bulletSpeed * Time.deltaTime;

            // Character hit?
            var hit = Dungeon.active.Characters.FirstOrDefault(
                c => !c.Is(Character.State.Dead) && (tr.transform.position - c.transform.position).sqrMagnitude < sqrRadius);
            if (hit != null)
            {
                // Only the first living character inside the radius is damaged, with one fire-type
                // roll of the configured dice.
                hit.TakeDamage(new Damage(dice.Roll(), DamageType.Fire));
                break;
            }

            // Obstacle hit?
            var cell = Dungeon.active.grid.WorldToCell(tr.position);
            if (cell == null)
            {
                // Leaving the grid ends the flight.
                break;
            }

            // Break obstacle?
            var breakable = cell.GetOccupantOfType<IBreakable>();
            if (breakable != null &&
                cell.GetOccupantOfType<BearTrapBehaviour>() == null &&
                cell.GetOccupantOfType<ProximityTrapBehaviour>() == null && 
                !breakable.Broken)
            {
                // A breakable occupant that is not already broken is broken, unless its cell also
                // holds a bear trap or proximity trap. Either way the flight then ends.
                breakable.Break(HitType.Normal);
                break;
            }

            // Obstructed cell hit?
            if (cell != null &&
                cell != wallCell &&
                (cell.IsAnyType(Cell.Type.Wall | Cell.Type.Blocked) ||
                 cell.room != obj.Owner.room))
            {
                // The bullet stops on wall or blocked cells other than its own wall cell, or when
                // it enters a cell belonging to a different room than the trap owner's.
                break;
            }

            yield return null;
        }

        // Destroy
        DestroyBullet(bullet);

        // Contact hit
        var pos = tr.position;
        // The hit effect is placed at floor height.
        pos.y = 0f;
        if (hitPrefab != null)
        {
            Instantiate(hitPrefab, pos, Quaternion.identity);
        }
    }

    void DestroyBullet(GameObject bullet)
    {
        if (bullet == null)
        {
            return;
        }
        if (MasterAudio.SafeInstance != null)
        {
            // Sounds following the bullet, such as the charging sound started in CreateBullet, are
            // stopped before it is destroyed. The check skips this when no MasterAudio instance
            // exists.
            MasterAudio.StopAllSoundsOfTransform(bullet.transform);
        }
        Destroy(bullet);
    }
}
