/*
 * Drives a spawner character that hands out SpawnAction objects while the player is in its room.
 * Once maxSpawnCount living spawnlings exist, it waits in 0.1 second steps instead. Its own grid
 * cell is blocked while the component is enabled. Each SpawnAction shows an optional indicator and
 * waits a random delay. It then creates the enemy through DungeonCreator on the spawner's cell,
 * plays animation and sound, and records the new character in the list it shares with SpawnerAI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

[RequireComponent(typeof(Character))]
public class SpawnerAI : DecisionBehaviour
{
    public GameObject spawnPrefab;
    public GameObject spawnIndicatorPrefab;
    public int maxSpawnCount;
    public float spawnDuration;
    public float spawnDelayMin = 2.0f;
    public float spawnDelayMax = 4.0f;
    public AnimationParameters animationTrigger;
    public AudioParameters audioTrigger = AudioParameters.SpawnerFartA;

    Character character;
    DungeonCreator dungeonCreator;
    List<Character> spawnlings = new List<Character>();
    Cell cell;

    void Awake()
    {
        if (spawnPrefab == null)
        {
            Debug.LogError("No spawn prefab defined!");
        }
        this.character = GetComponent<Character>();
        if (this.character == null)
        {
            Debug.LogError("No character found!");
        }

        var dungeonCreatorObject = GameObject.Find("DungeonCreator_pre");
        if (dungeonCreatorObject == null)
        {
            Debug.LogError("DungeonCreator_pre not found!");
        }
        this.dungeonCreator = dungeonCreatorObject.GetComponent<DungeonCreator>();
        if (dungeonCreator == null)
        {
            Debug.LogError("No DungeonCreator script found!");
        }

        // The cell is looked up once here, so Dungeon.active must already exist when Awake runs.
        // This also lets OnEnable block the cell right after.
        this.cell = Dungeon.active.grid.WorldToCell(transform.position);
    }

    void OnEnable()
    {
        if (cell != null)
        {
            cell.SetBlocked(true);
        }
    }
    void OnDisable()
    {
        if (cell != null)
        {
            cell.SetBlocked(false);
        }
    }

    public override Action PerformAction()
    {
        if (spawnPrefab == null || !EnemyInRoom())
        {
            return null;
        }
        // Walks the list backward so that removing a dead spawnling does not shift entries not yet
        // visited. Only living ones then count toward maxSpawnCount.
        for (var i = spawnlings.Count - 1; i >= 0; i--)
        {
            var spawnling = spawnlings[i];
            if (spawnling.Is(Character.State.Dead))
            {
                spawnlings.Remove(spawnling);
            }
        }
        if (spawnlings.Count >= maxSpawnCount)
        {
            return new NoAction { duration = 0.1f };
        }

        // The action receives this same list object, so the spawnling it adds is counted by the
        // next PerformAction call.
        return new SpawnAction
        {
            animationTrigger = this.animationTrigger,
            audioTrigger = this.audioTrigger,
            spawnPrefab = this.spawnPrefab,
            spawnIndicatorPrefab = this.spawnIndicatorPrefab,
            spawnlings = spawnlings,
            dungeonCreator = dungeonCreator,
            cell = cell,
            duration = this.spawnDuration,
            spawnDelay = Random.Range(spawnDelayMin, spawnDelayMax)
        };
    }

    /// <summary>
    /// True only when an active dungeon has a player character and that character shares the
    /// spawner's room.
    /// </summary>
    bool EnemyInRoom()
    {
        if (Dungeon.active == null || Dungeon.active.Character == null)
        {
            return false;
        }
        var player = Dungeon.active.Character.gameObject;
        return Dungeon.active.InSameRoom(gameObject, player);
    }
}

public class SpawnAction : Action
{
    Animator animator;
    GameObject effect;

    public AnimationParameters animationTrigger;
    public AudioParameters audioTrigger;
    public DungeonCreator dungeonCreator;
    public List<Character> spawnlings;
    public Cell cell;
    public GameObject spawnPrefab;
    public GameObject spawnIndicatorPrefab;
    public float spawnDelay;

    public override void Init()
    {
        this.animator = actor.GetComponent<Animator>();
    }

    public override IEnumerator Perform()
    {

        if (spawnIndicatorPrefab != null)
        {
            effect = GameObject.Instantiate(spawnIndicatorPrefab, actor.transform.position, actor.transform.rotation);
            // Parenting keeps the indicator attached to the spawner while the delay runs.
            effect.transform.parent = actor.transform;
        }

        yield return new WaitForSeconds(spawnDelay);

        if (effect != null)
        {
            GameObject.Destroy(effect);
        }

        var spawnling = dungeonCreator.CreateEnemy(spawnPrefab, cell);
        if (animator != null)
        {
            animator.Set(animationTrigger);
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(audioTrigger, actor.transform.position);

        var enemyCh = spawnling.GetComponent<Character>();
        if (enemyCh == null)
        {
            Debug.LogError("Spawnling doesn't have character script attached!");
        }
        spawnlings.Add(enemyCh);

        if (cell != null)
        {
            cell.Reserve(actor, 1);
        }

        // Waits out the rest of duration, so the whole action lasts duration. With duration 5 and
        // spawnDelay 3, it waits 2 more seconds.
        yield return new WaitForSeconds(this.duration - this.spawnDelay);
    }
}
