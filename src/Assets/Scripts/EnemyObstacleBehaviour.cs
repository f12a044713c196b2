/*
 * Keeps the required ObstacleBehaviour blocked while its room holds enemies. The room is fixed
 * once in Awake from the object's position. Dungeon events then drive the updates: an enemy added
 * in the active room blocks at once, and any removal there triggers a full recount. Unity calls
 * OnEnable before Start, so Start's level check can override the first UpdateBlock.
 */
using UnityEngine;

using Extensions;

[RequireComponent(typeof(ObstacleBehaviour))]
public class EnemyObstacleBehaviour : MonoBehaviour {
	private ObstacleBehaviour obstacle;
	private Room room;

	public bool levelLocking = true;

	void Awake() {

		room = Dungeon.active.grid.WorldToRoom(transform.position);
		obstacle = GetComponent<ObstacleBehaviour>();
		if(obstacle == null) {
			Debug.LogError("No ObstacleBehaviour found!");
		}
	}

	void Start() {

		if(!levelLocking) return;

		// For example, with levelUnlocked 5 and level 3 the obstacle is opened and the component
		// is disabled. With both set to 3, nothing changes.
		int minLevel = DungeonState.ddata.resources.levelUnlocked;
		int currentlevel = DungeonState.ddata.level;

		if(minLevel > currentlevel) {
			obstacle.SetBlocked(false);
			// Disabling runs OnDisable, which removes the listeners so later events cannot block
			// the obstacle again.
			enabled = false;
		}
	}

	void OnEnable() {
		Dungeon.active.OnCharacterAdded += new System.Action<Character>(OnCharacterAddedListener);
		Dungeon.active.OnCharacterRemoved += new System.Action<Character>(OnCharacterRemovedListener);
		UpdateBlock();
	}

	void OnDisable() {

		if(Dungeon.active != null) {
			Dungeon.active.OnCharacterAdded -= new System.Action<Character>(OnCharacterAddedListener);
			Dungeon.active.OnCharacterRemoved -= new System.Action<Character>(OnCharacterRemovedListener);
		}
	}

	private void OnCharacterAddedListener(Character character) {
		// Only enemies block here, while removals of any side lead to a recount.
		if(character.side != Character.Side.Enemies) return;
		Cell cell = Dungeon.active.grid.WorldToCell(character.transform.position);
		if(cell != null && cell.room == room && room.IsActive) {
			obstacle.SetBlocked(true);
		}

	}

	private void OnCharacterRemovedListener(Character character) {
		Cell cell = Dungeon.active.grid.WorldToCell(character.transform.position);
		if(cell != null && cell.room == room && room.IsActive) {
			UpdateBlock();
		}
	}

	private void UpdateBlock() {
		// A full recount, rather than a running counter, keeps the block state from drifting on
		// repeated or missed events.
		bool enemyBlocked = Room.EnemiesInRoom(room);
		obstacle.SetBlocked(enemyBlocked);
	}
}
