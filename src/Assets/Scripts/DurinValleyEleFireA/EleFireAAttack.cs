/*
 * Marks a set of floor cells with indicator markers while a hiss sound plays, then strikes each
 * marked cell with a fire pillar. OnPreDelay chooses the cells and stores them in targetCells, and
 * OnPostDelay uses that list, so it must run after OnPreDelay. OnPostDelay removes the markers,
 * spawns the effects, damages characters reserving the cells and breaks breakables there. Markers
 * and effects are kept in lists so that DeInit can destroy whatever is still alive and reset the
 * skill.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Extensions;
using UnityEngine;

public class EleFireAAttack : Skill
{
    protected CharacterMovement2 movement;
    protected Animator animator;
    protected CombatBehaviour combat;
    protected Character character;

    public GameObject indicatorPrefab;
    public GameObject effectPrefab;
    protected Damage skillDamage;
    /// <summary>
    /// Filled by OnPreDelay and read by OnPostDelay; cleared in DeInit.
    /// </summary>
    protected List<Cell> targetCells;
    public Vector3 indicatorOffset = new Vector3(0,0.1f,0);
    /// <summary>
    /// Fire effects stay alive after the strike until DeInit destroys them.
    /// </summary>
    protected List<GameObject> effectGos = new List<GameObject>();
    protected List<GameObject> indicatorGos = new List<GameObject>();

    public int targetCellCount = 3;
    public float indicatorDelay = 0.5f;
    public float attackDuration = 0.533f;

    protected PlaySoundResult hissSound;

    public override void Init()
    {
        base.Init();
        animator = actor.GetComponent<Animator>();
        movement = actor.GetComponent<CharacterMovement2>();
        combat = actor.GetComponent<CombatBehaviour>();
        character = actor.GetComponent<Character>();
    }

    protected override bool OnPreDelay()
    {
        if (!base.OnPreDelay()) {
            return false;
        }

        if (target == null) {
            return false;
        }
        // Cells are chosen relative to the actor's cell, and that cell is always excluded by the
        // filters below.
        Cell actorCell = Dungeon.active.grid.WorldToCell(actor.transform.position);

        // A maxRange above 10 draws candidates from every floor cell of the actor's room;
        // otherwise only the actor's neighbor cells are candidates.
        if (maxRange > 10f) {
            targetCells = actorCell.room.floors
                .Where(c => {
                    // Non-walkable cells qualify only when they hold an explosion barrel, so
                    // barrels can be struck. Walkable cells are rejected when an enemy-side
                    // character has reserved them, and are accepted otherwise.
                    if (c != actorCell) {
                        if (!c.Walkable) {
                            if (c.GetOccupantOfType<ExplosionBarrelTrapBehaviour>() != null) {
                                return true;
                            }
                            return false;
                        }

  
                        if (c.Reserver != null) {
                            Character occupantchar = c.Reserver.GetComponent<Character>();
                            if (occupantchar != null && occupantchar.side == Character.Side.Enemies) {
                                return false;
                            }
                        }
                        return true;
                    }
                    return false;
                })
                .TakeRandom(targetCellCount)
                .ToList();
        }
        else {
            // Same filter as above, applied to the neighbor cells.
            targetCells = actorCell.GetNeighbors(NeighborMask.All)
                .Where(c => {
                    if (c != actorCell) {
                        if (!c.Walkable) {
                            if (c.GetOccupantOfType<ExplosionBarrelTrapBehaviour>() != null) {
                                return true;
                            }
                            return false;
                        }

                      
                        if (c.Reserver != null) {
                            Character occupantchar = c.Reserver.GetComponent<Character>();
                            if (occupantchar != null && occupantchar.side == Character.Side.Enemies) {
                                return false;
                            }
                        }
                        return true;
                    }
                    return false;
                })
                .TakeRandom(targetCellCount)
                .ToList();
        }
        Cell targetCell = Dungeon.active.grid.WorldToCell(target.transform.position);
        // The target's own cell is appended after the random pick, and only when it is in the
        // actor's room.
        if(targetCell.room == actorCell.room) targetCells.Add(targetCell);

        if (animator != null) {
            animator.Set(animationTrigger);
        }

        if (indicatorPrefab != null) {
            foreach (Cell cell in targetCells) {
                var indicator = Instantiate(indicatorPrefab, cell.ToWorld() + indicatorOffset, Quaternion.identity);
                TargetMarker targetMarker = indicator.GetComponent<TargetMarker>();
                if (targetMarker != null) {
                    // The marker gets the skill's delay minus indicatorDelay; with a delay of 1.5
                    // and the default 0.5 it receives 1.0.
                    targetMarker.ChangeState(delay - indicatorDelay);
                }
                indicatorGos.Add(indicator);
            }
        }
        // The handle is kept so that OnPostDelay can stop the hiss when the fire lands.
        hissSound = MasterAudio.PlaySound3DAtVector3(AudioParameters.BarrelHiss, actor.transform.position);
        return true;
    }

    protected override bool OnPostDelay()
    {
        if (!base.OnPostDelay()) {
            return false;
        }

       
        if (actor == null) {
            return false;
        }

       
        if (combat == null) {
            return false;
        }

        if(hissSound != null) {
            hissSound.ActingVariation.Stop();
        }
        // Markers are destroyed here but the list is emptied only in DeInit.
        foreach (GameObject indicator in indicatorGos) {
            if (indicator != null) {
                Destroy(indicator);
            }
            }
        foreach (Cell cell in targetCells) {
            // Each pillar gets a random yaw between 0 and 180 degrees.
            Quaternion rotation = Quaternion.Euler(Vector3.up * Random.Range(0f, 180f));
            if (effectPrefab != null) {
                effectGos.Add(Instantiate(effectPrefab, cell.ToWorld(), rotation));
            }
            MasterAudio.PlaySound3DAtVector3(AudioParameters.FirePillar, cell.ToWorld());
            // Damage reaches only a character that reserves the cell, not one merely passing over
            // it.
            if (cell.Reserver != null) {
                Character victim = cell.Reserver.GetComponent<Character>();
                if (victim != null) {
                    DamageVictim(victim, GetDamage());
                }
            }
            // Breakables, including barrels let in by the cell filter, break with the Explosion
            // hit type.
            IBreakable breakable = cell.GetOccupantOfType<IBreakable>();
            if(breakable != null) {
                breakable.Break(HitType.Explosion);
            }
            
        }

        

        return true;
    }
    /// <summary>
    /// Destroys leftover markers and every spawned fire effect, then empties all three lists so the
    /// next use starts fresh.
    /// </summary>
    public override void DeInit()
    {
        base.DeInit();
        foreach (GameObject indicator in indicatorGos) {
            if (indicator != null) {
                Destroy(indicator);
            }
        }
        indicatorGos.Clear();
        foreach (GameObject effect in effectGos) {
            if (effect != null) {
                Destroy(effect);
            }
        }
        effectGos.Clear();
        targetCells.Clear();
    }

}
