/*
 * Runs a boss room. On Start it collects the room's door behaviours and looks for a living boss
 * enemy inside the room. If there is none, it summons an elevator at once; otherwise it waits for
 * the boss's death, makes the player champion and then summons the elevator. While the player is
 * elsewhere the boss is disabled and parked here, and the first entry through a door cell drops it
 * in with an effect and sound. Every character added to or removed from the dungeon re-runs
 * UpdateRoom, which locks the doors while the player is in this room and unlocks them otherwise.
 * OnDestroy removes each subscription that Start made.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DarkTonic.MasterAudio;

using Extensions;

public class BossRoomBehaviour : MonoBehaviour
{

    /// <summary>
    /// Becomes true once the player is found in the room or enters a door cell, so EnterRoom is
    /// started at most once.
    /// </summary>
    bool active;

    Room room;
    List<DoorBehaviour> doors;
    Cell centerCell;
    Character boss;

    public GameObject spawnEffectPrefab;
    public GameObject elevatorPrefab;

    public float maxWaitTime = 5f;
    public float spawnDelay = 1.5f;
    public float spawnDuration = 0.5f;
    public float spawnPuffDelay = .896f;

    public float elevatorSpawnDelay = 3.5f;

    void Awake() {
        if (elevatorPrefab == null) { 
            Debug.LogError("No elevator prefab assigned!");
        }

        // Resolved in Awake from this object's position; Start and OnDestroy both walk room.doors.
        room = Dungeon.active.grid.WorldToRoom(transform.position);
        if (room == null) {
            Debug.LogError("No room found!");
        }

        centerCell = Dungeon.active.grid.WorldToCell(transform.position);
    }

    void Start()
    {
        Cell cell = Dungeon.active.grid.WorldToCell(Dungeon.active.PlayerPosition);
        if (cell.room == room)
        {
            active = true;
        }

        doors = new List<DoorBehaviour>();
        foreach(Cell doorCell in room.doors)
        {
            DoorBehaviour doorOcc = doorCell.GetOccupantOfType<DoorBehaviour>();
            if (doorOcc == null)
            {
                Debug.LogError("No door on door cell!");
            }

            DoorBehaviour door = doorOcc.GetComponent<DoorBehaviour>();
            doors.Add(door);
        }

        Room playerRoom = Dungeon.active.grid.WorldToRoom(Dungeon.active.PlayerPosition);
        // This comparison by room replaces the result of the cell check above, so active ends up
        // true only when the player's position maps to this room.
        active = (playerRoom == room);

        // The boss is the first character in Dungeon.active.Characters that is not on the heroes
        // side, is not dead, stands in this room and has an EnemyBehaviour with its boss flag set.
        boss = Dungeon.active.Characters.FirstOrDefault(c => {
            if (c.side == Character.Side.Heroes || c.Is(Character.State.Dead)) return false;

            Room charRoom = Dungeon.active.grid.WorldToRoom(c.transform.position);
            if (charRoom != room) return false;

            EnemyBehaviour enemy = c.GetComponent<EnemyBehaviour>();
            return (enemy != null && enemy.boss);
        });
        // With no boss left in the room, the exit elevator is summoned straight away.
        if (boss == null)
        {
            StartCoroutine(SummonElevator());
        }
        else
        {
            boss.OnCharacterDeath += OnBossDeathListener;

            DragonAAI ai = boss.GetComponent<DragonAAI>();
            if (ai != null)
            {
                ai.CenterCell = centerCell;
            }

            // Hidden at this object's position until EnterRoom enables and drops it.
            if (!active)
            {
                boss.gameObject.SetActive(false);
                boss.transform.position = transform.position;
            }
        }

        // Both dungeon events call UpdateRoom, so the door locks follow the player's room whenever
        // the character list changes.
        Dungeon.active.OnCharacterAdded += OnCharacterEvent;
        Dungeon.active.OnCharacterRemoved += OnCharacterEvent;

        // set event
        foreach (Cell doorCell in room.doors) { doorCell.OnEnter += OnDoorCellEnterListener; }

        // update room
        UpdateRoom();
    }

    void OnDestroy() {
        if (boss != null) {
            boss.OnCharacterDeath -= OnBossDeathListener;
        }

        if (Dungeon.active != null) {
            Dungeon.active.OnCharacterAdded -= OnCharacterEvent;
            Dungeon.active.OnCharacterRemoved -= OnCharacterEvent;
        }

        foreach (Cell cell in room.doors) { cell.OnEnter -= OnDoorCellEnterListener; }
    }

    /// <summary>
    /// If there is no player, or the player has no CharacterBehaviour, this returns before the
    /// elevator is summoned.
    /// </summary>
    void OnBossDeathListener() {
        if (Dungeon.active.Player == null) return;
        CharacterBehaviour player = Dungeon.active.Player.GetComponent<CharacterBehaviour>();
        if (player == null) return;

        player.Champion = true;

        StartCoroutine(SummonElevator());
    }

    void OnDoorCellEnterListener(Cell cell)
    {
        if (active) return;

        active = true;
        StartCoroutine(EnterRoom());
    }

    void OnCharacterEvent(Character character)
    {
        UpdateRoom();
    }

    /// <summary>
    /// With the default values the timeline runs as follows: after 1.5 s the boss is enabled 100
    /// units up and its drop trigger fires. One frame later it is set to this object's position. A
    /// further 0.896 s on, the puff effect and the rumble play, about 2.4 s after entry.
    /// </summary>
    IEnumerator EnterRoom()
    {
        if (boss == null) { yield break; }

        CameraMovementDungeon camera = Camera.main.GetComponent<CameraMovementDungeon>();
        if (camera != null)
        {
            camera.SetTarget(transform);
        }

        // dragon spawn
        yield return new WaitForSeconds(spawnDelay);
        boss.gameObject.transform.position += Vector3.up * 100f;
        boss.gameObject.SetActive(true);

        Animator animator = boss.GetComponent<Animator>();
        if (animator != null) {
            animator.Set(AnimationParameters.DungeonDropTrigger);
        }

        yield return null;
        boss.gameObject.transform.position = transform.position;

        yield return new WaitForSeconds(spawnPuffDelay);

        if (spawnEffectPrefab != null) {
            Instantiate(spawnEffectPrefab, boss.gameObject.transform.position, boss.gameObject.transform.rotation);
        }

        MasterAudio.PlaySound3DAtVector3(AudioParameters.BashRumble, boss.gameObject.transform.position);
    }

    void UpdateRoom()
    {
        if (Dungeon.active.Player == null)
        {
            return;
        }

        Room playerRoom = Dungeon.active.grid.WorldToRoom(Dungeon.active.PlayerPosition);
        if (playerRoom == room)
        {
            UpdateDoors(true);
        }
        else
        {
            UpdateDoors(false);
        }
    }

    /// <summary>
    /// Only doors whose Locked state differs from the request are changed, and each is given the
    /// cell under its own position.
    /// </summary>
    void UpdateDoors(bool locked)
    {
        if (doors == null) {
            return;
        }

        foreach(DoorBehaviour door in doors)
        {
            Cell cell = Dungeon.active.grid.WorldToCell(door.transform.position);
            if (locked && !door.Locked)
            {
                door.Lock(cell);
            }
            else if(!locked && door.Locked)
            {
                door.Unlock(cell);
            }
        }
    }

    /// <summary>
    /// The drop sound plays 0.5 s before the elevator appears, so with the default 3.5 s the sound
    /// starts at 3.0 s and the elevator spawns at 3.5 s.
    /// </summary>
    IEnumerator SummonElevator() {
        if (elevatorPrefab == null) { yield break; }
        yield return new WaitForSeconds(elevatorSpawnDelay - 0.5f);

        // spawn elevator
        MasterAudio.PlaySound3DAtVector3(AudioParameters.ElevatorDrop, transform.position);
        yield return new WaitForSeconds(0.5f);

        GameObject go = Instantiate(elevatorPrefab, transform.position, elevatorPrefab.transform.rotation);
        InteractiveObject obj = go.GetComponent<InteractiveObject>();
        if (obj != null)
        {
            obj.AddToWorld(transform.position, true);
        }
    }
}
