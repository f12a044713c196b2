/*
 * Central per-scene controller for a dungeon run, reachable through the static active reference
 * that Awake sets and OnDestroy clears. Characters register through AddCharacter: the hero becomes
 * Player and Character and has death and level-up listeners attached, which start the score-screen
 * and level-up coroutines. Usable objects get indicator objects, and TapInteractive resolves
 * screen taps against them nearest first, then falls back to the ground cell under the tap. Loot,
 * gold, gems, XP, items and traps are created here, recorded in DungeonState.ddata and thrown to
 * spread-out landing spots. Rooms are revealed or hidden with height animations, and SaveState and
 * ExitDungeon push every data holder to storage before leaving. The hero must be registered before
 * Start, EnableDungeon or any throw runs, because each reads Player.transform.
 */
using I2.Loc;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;

public class Dungeon : MonoBehaviour
{
	/// <summary>
	/// Single live instance. Several instance methods also call through it rather than this.
	/// </summary>
	public static Dungeon active;

	/// <summary>
	/// Seconds used to normalise elapsed time for both room animations.
	/// </summary>
	public float duration = 0.3f;
	/// <summary>
	/// Seconds between the hero's death and the score popup.
	/// </summary>
	public float scoreScreenDelay = 2f;
	/// <summary>
	/// Seconds between the level-up effect and the level-up loot throw.
	/// </summary>
	public float levelupLootDelay = 1f;

	// Debug mode
	private bool _debugMode;
	public bool DebugMode {get {return _debugMode;}}

	/// <summary>
	/// Maps normalised time to an interpolation factor. A room finishes appearing only once this
	/// yields at least 1, and finishes hiding once it yields 0 or less.
	/// </summary>
	public AnimationCurve appearCurve;

	[HideInInspector]
	public Grid grid;
	[HideInInspector]
	public Bounds bounds;

	// Loot tables
	[HideInInspector]
	public LootTable<LTGameObject> lootGold;
	[HideInInspector]
	public LootTable<LTGameObject> lootLevelUp;
	[HideInInspector]
	public LootTable<LTGameObject> lootRandomItem;

	// Actions
	public Action<Character> OnCharacterAdded;
	public Action<Character> OnCharacterRemoved;

	/// <summary>
	/// Raised by ShowRoom before the appear animation starts. OnRoomShown and OnRoomHidden are
	/// raised after the animation or by the immediate variants.
	/// </summary>
	public event Action<Room> OnRoomShowing;
	public event Action<Room> OnRoomShown;
	public event Action<Room> OnRoomHidden;

	/// <summary>
	/// Enemy characters in registration order. The Character property holds the hero separately.
	/// </summary>
	private List<Character> enemies = new List<Character>();
	private List<Room> rooms = new List<Room>();

	/// <summary>
	/// One indicator per usable object. AddInteractive refuses duplicates, so each key maps to
	/// exactly one indicator.
	/// </summary>
	private Dictionary<UsableObject, InteractiveIndicator> interactives = new Dictionary<UsableObject, InteractiveIndicator>();

	// Player data
	private GameObject _player;
	public GameObject Player
	{
		get { return _player; }
		// Replacing a non-null player with another non-null one only logs an error and still
		// assigns. Assigning null is always silent, which is how RemoveCharacter clears it.
		private set
		{
			if (value != null && _player != null)
				Debug.LogError("Player has already been set!");
			_player = value;
		}
	}

	// Character data
	private Character _character;
	public Character Character
	{
		get { return _character; }
		private set
		{
			if (value != null && _character != null)
				Debug.LogError("Character has already been set!");
			_character = value;
		}
	}

	// Utils
	public Vector3 PlayerPosition
	{
		get { return _player.transform.position; }
	}

	/// <summary>
	/// Lazily yields the hero first, then every non-null enemy. The list is indexed rather than
	/// enumerated, so the count is re-read on each step.
	/// </summary>
	public IEnumerable<Character> Characters
	{
		get
		{
			if (Character != null)
				yield return Character;
			for (int i=0; i<enemies.Count; i++)
				if (enemies[i] != null)
					yield return enemies[i];
		}
	}

	// Character methods
	public void AddCharacter(Character character)
	{
		// Routes by side: a hero fills Player and Character and gets the death and level-up
		// listeners, and an enemy is appended. Any other side only triggers the OnCharacterAdded
		// notification.
		if (character.side == Character.Side.Heroes)
		{
			Player = character.gameObject;
			Character = character;

			character.OnCharacterDeath += OnCharacterDeathListener;
			character.OnCharacterLevelUp += OnCharacterLevelUpListener;
		}
		else if (character.side == Character.Side.Enemies)
		{
			enemies.Add(character);
		}

		// Notify
		if (OnCharacterAdded != null)
			OnCharacterAdded(character);
	}

	/// <summary>
	/// Mirrors AddCharacter, detaching the listeners so a removed hero no longer triggers the score
	/// screen or level-up effects.
	/// </summary>
	public void RemoveCharacter(Character character)
	{
		if (character.side == Character.Side.Heroes)
		{
			Player = null;
			Character = null;

			character.OnCharacterDeath -= OnCharacterDeathListener;
			character.OnCharacterLevelUp -= OnCharacterLevelUpListener;
		}
		else if (character.side == Character.Side.Enemies)
		{
			enemies.Remove(character);
		}

		// Notify
		if (OnCharacterRemoved != null)
			OnCharacterRemoved(character);
	}

	/// <summary>
	/// For a hero this yields only the hero itself. For anyone else it yields every enemy,
	/// including ch and, unlike Characters, null entries.
	/// </summary>
	public IEnumerable<Character> GetFriendlies (Character ch)
	{
		if (ch.side == Character.Side.Heroes)
		{
			yield return Character;
		}
		else
		{
			for (int i=0; i<enemies.Count; i++)
				yield return enemies[i];
		}
	}

	/// <summary>
	/// The inverse of GetFriendlies: a hero receives all enemies, and any other side receives the
	/// single hero, which may be null.
	/// </summary>
	public IEnumerable<Character> GetEnemies (Character ch)
	{
		if (ch.side == Character.Side.Heroes)
		{
			for (int i=0; i<enemies.Count; i++)
				yield return enemies[i];
		}
		else
		{
			yield return Character;
		}
	}

	// Rooms methods
	public IEnumerable<Room> Rooms
	{
		get { return rooms; }
	}

	/// <summary>
	/// Appends without a duplicate check.
	/// </summary>
	public void AddRoom(Room room)
	{
		rooms.Add(room);
	}

	// Inventory
	private DungeonInventory inventory;
	public DungeonInventory Inventory
	{
		get { return inventory; }
	}

	// Interactives methods (for indicator)
	public bool AddInteractive(UsableObject obj)
	{
		// Returns false and logs a warning when an indicator already exists, so callers can tell
		// whether one was created.
		if (interactives.ContainsKey(obj))
		{
			Debug.LogWarning("Could not add interactive object " + obj.name + " to interactives");
			return false;
		}
		GameObject prefab;

		// The first matching component wins, so this order decides the prefab for objects carrying
		// several behaviours; a dragon, for example, is tested before the generic enemy check.
		// Anything unmatched gets the generic indicator.
		if (obj.GetComponent<DragonAAI>())
		{
			prefab = dragonIndicatorPrefab;
		}
		else if (obj.GetComponent<EnemyBehaviour>())
		{
			prefab = enemyIndicatorPrefab;
		}
		else if (obj.GetComponent<CharacterBehaviour>())
		{
			prefab = heroIndicatorPrefab;
		}
		else if (obj.GetComponent<DoorBehaviour>())
		{
			prefab = doorIndicatorPrefab;
		}
		else if (obj.GetComponent<DungeonExitBehaviour>())
		{
			prefab = exitIndicatorPrefab;
		}
		else if (obj.GetComponent<ShoppyBehaviour>())
		{
			prefab = shopIndicatorPrefab;
		}
		else if (obj.GetComponent<CampExitBehaviour>())
		{
			prefab = campExitIndicatorPrefab;
		}
		else if (obj.GetComponent<ShopKeeperBehaviour>())
		{
			prefab = shopkeeperIndicatorPrefab;
		}
		else if (obj.GetComponent<BarricadeTrapBehaviour>())
		{
			prefab = hiddenIndicatorPrefab;
		}
		else if (obj.GetComponent<BearTrapBehaviour>() || obj.GetComponent<ProximityTrapBehaviour>())
		{
			prefab = breakableBearTrapIndicatorPrefab;
		}
		else if (obj.GetComponent<BarricadeTrapBehaviour>() || obj.GetComponent<HintBehaviour>())
		{
			prefab = barricadeIndicatorPrefab;
		}
		else if (obj.GetComponent<IRuneBreakable>() != null)
		{
			prefab = breakableIndicatorPrefab;
		}
		else if (obj.GetComponent<BreakableObstacleBehaviour>() != null)
		{
			prefab = pickaxeIndicatorPrefab;
		}
		else if (obj.GetComponent<RateLetterBehaviour>())
		{
			prefab = hiddenIndicatorPrefab;
		}
		else
		{
			prefab = genericIndicatorPrefab;
		}

		// The prefab must carry an InteractiveIndicator. It is bound to obj before being stored,
		// so later lookups always find a targeted indicator.
		GameObject indicator_go = Instantiate(prefab);
		InteractiveIndicator indicator = indicator_go.GetComponent<InteractiveIndicator>();
		indicator.SetTarget(obj);
		interactives.Add(obj, indicator);
		return true;
	}

	public bool RemoveInteractive(UsableObject obj)
	{
		InteractiveIndicator indicator;
		// Destroys the indicator only if Unity still considers it alive, then drops the key.
		// Returns false when obj was never registered.
		if (interactives.TryGetValue(obj, out indicator))
		{
			if (indicator != null)
				Destroy(indicator.gameObject);
			return interactives.Remove(obj);
		}
		return false;
	}

	/// <summary>
	/// Enabling requires every flag of the selected consumable type to be present in the object's
	/// usable types. With None selected, x &amp; 0 equals 0, so enable equals active. Inactive
	/// objects stay visible, while active ones show only when a consumable is selected and matches.
	/// Example: None selected and active true gives enabled but hidden.
	/// </summary>
	public void SetInteractiveActive(UsableObject obj, bool active)
	{
		InteractiveIndicator indicator;
		if (interactives.TryGetValue(obj, out indicator))
		{
			ConsumableType objConsuType = obj.GetUsableTypes();
			indicator.SetActive(active);
			bool enable = active && (objConsuType & activeConsuType) == activeConsuType;
			bool visible = !active || (enable && activeConsuType != ConsumableType.None);

			indicator.SetEnabled(enable);
			indicator.SetVisible(visible);
		}
	}

	/// <summary>
	/// Returns null when obj has no registered indicator.
	/// </summary>
	public InteractiveIndicator GetIndicator(UsableObject obj)
	{
		InteractiveIndicator indicator;
		if (interactives.TryGetValue(obj, out indicator))
			return indicator;
		return null;
	}

	// Prefabs
	public GameObject xpPrefab;
	public GameObject levelupEffectPrefab;

	public GameObject genericIndicatorPrefab;
	public GameObject enemyIndicatorPrefab;
	public GameObject heroIndicatorPrefab;
	public GameObject doorIndicatorPrefab;
	public GameObject exitIndicatorPrefab;
	public GameObject shopIndicatorPrefab;
	public GameObject campExitIndicatorPrefab;
	public GameObject shopkeeperIndicatorPrefab;
	public GameObject dragonIndicatorPrefab;
	public GameObject hiddenIndicatorPrefab;
	public GameObject breakableBearTrapIndicatorPrefab;
	public GameObject breakableIndicatorPrefab;
	public GameObject barricadeIndicatorPrefab;
	public GameObject pickaxeIndicatorPrefab;
	/// <summary>
	/// Spawned at the tap point when TapInteractive finds nothing to act on.
	/// </summary>
	[SerializeField]
	GameObject missClickEffectPrefab;

	// Events
	public event Action<Target> OnClickTarget;

	// Private stuff

	ThrowBehaviour throws;
	bool saving;

	/// <summary>
	/// Consumable type last chosen through ShowInteractiveIndicators. None means no consumable is
	/// selected.
	/// </summary>
	ConsumableType activeConsuType = ConsumableType.None;

	// Callbacks
	void Awake ()
	{
		// Assigned first so other objects' Start methods can already reach the dungeon.
		active = this;

		throws = GetComponent<ThrowBehaviour>();
		if (throws == null)
			Debug.LogError("No ThrowBehaviour attached to dungeon!");

		inventory = GetComponent<DungeonInventory>();
		if (inventory == null)
			Debug.LogError("No DungeonInventory attached to dungeon!");
	}

	void Start ()
	{
		// Snaps the camera to the hero, so the hero must already be registered when Start runs.
		var cmd = Camera.main.GetComponent<CameraMovementDungeon>();
		cmd.SetTarget(Player.transform.position, true);
	}

	void OnDestroy ()
	{
		active = null;
	}

	// Character callbacks
	void OnCharacterDeathListener ()
	{
		// Reads the level at the moment of death and hands it to the delayed score popup.
		StartCoroutine(ShowScoreScreen(DungeonState.ddata.level));
	}

	void OnCharacterLevelUpListener ()
	{
		Transform tr = Player.transform;
		StartCoroutine(LevelupEffect(tr));
		StartCoroutine(ThrowLevelupLoot(levelupLootDelay, tr));
	}

	// Level up stuff
	IEnumerator LevelupEffect (Transform tr)
	{
		if (levelupEffectPrefab == null)
			yield break;

		// Keeps the effect on the hero each frame until the effect is destroyed. elapsed starts at
		// 1 against a cap of 10, so following stops after about 9 seconds.
		GameObject obj = Instantiate(levelupEffectPrefab, tr.position, Quaternion.identity);
		UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.level_up.ToUpper());
		float maxDuration = 10;
		for (float elapsed = 1; elapsed < maxDuration; elapsed += Time.deltaTime)
		{
			if (obj == null)
				break;
			obj.transform.position = tr.position;
			yield return null;
		}
	}

	IEnumerator ThrowLevelupLoot (float delay, Transform tr)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);

		// Entries named with the literal string "null" spawn nothing. Every other entry becomes an
		// item thrown from the hero's position.
		var loots = lootLevelUp.Query(SheetUtils.levelUpCount(), 0, null);
		foreach (var loot in loots)
		{
			if (loot.name == "null")
				continue;

			GameObject go;
			active.CreateItem(loot, out go);
			go.transform.position = tr.position;

			InteractiveObject obj = go.GetComponent<InteractiveObject>();
			active.ThrowToGround(obj);
		}
	}

	// CACHE
	List<LTGameObject> _throwCache = new List<LTGameObject>();
	/// <summary>
	/// Read by ThrowRandomItem, which passes it to the loot query, and refilled by ThrowLoot when
	/// cacheThrown is set.
	/// </summary>
	public IList<LTGameObject> throwCache { get { return _throwCache; } }

	public void AddToCache (LTGameObject obj)
	{
		_throwCache.Add(obj);
	}

	/// <summary>
	/// The query delegate lets callers choose the query arguments. With cacheThrown, the cache is
	/// emptied first and then holds only this batch's non-"null" entries. Otherwise the cache is
	/// left untouched.
	/// </summary>
	public void ThrowLoot(LootTable<LTGameObject> lootTable, Func<LootTable<LTGameObject>, IList<LTGameObject>> query, Vector3 position, bool cacheThrown = false)
	{
		if (lootTable == null)
			return;

		IList<LTGameObject> loots = query(lootTable);
		if (cacheThrown)
		{
			if (_throwCache == null)
				_throwCache = new List<LTGameObject>();
			else
				_throwCache.Clear();
		}
		foreach (var loot in loots)
		{
			if (loot.name == "null")
				continue;

			if (cacheThrown)
				_throwCache.Add(loot);

			GameObject go;
			active.CreateItem(loot, out go);
			// Every item starts at the same point. ThrowToGround then picks a separate landing
			// spot for each.
			go.transform.position = position;
			InteractiveObject obj = go.GetComponent<InteractiveObject>();
			ThrowToGround(obj);
		}
	}

	// Sequences
	IEnumerator ShowScoreScreen (int level)
	{
		yield return new WaitForSeconds(scoreScreenDelay);
		// Closing the popup exits with continueToNext false, which starts a new game.
		UIManager.Show(WindowType.PopupScore, (args) => {
			active.ExitDungeon(false);
		}, level);
	}

	// Save and exit
	public void ExitDungeon(bool continueToNext)
	{
		// true continues to GameState.NextDungeon, and false runs GameState.NewGame.
		System.Action afterSave = GameState.NextDungeon;

		if (!continueToNext)
			afterSave = GameState.NewGame;

		ExitDungeon(afterSave);
	}

	public void ExitDungeon(int level)
	{
		System.Action afterSave = () => { GameState.NextDungeon(level); };
		ExitDungeon(afterSave);
	}

	void ExitDungeon (System.Action afterSave)
	{
		// With a backend, destroying the dungeon and the follow-up action are both handed to
		// AutoSaver.Save. Random.Range on ints excludes its maximum, so the loading screen gets a
		// value from 1 to 44.
		System.Action afterClean = () => { Destroy(gameObject); };

		if (GameState.UseBackend)
		{
			// Loading screen
			UIManager.Show(WindowType.ScreenLoading, UnityEngine.Random.Range(1, 45));

			// Save dungeon state
			AutoSaver.Save(afterClean, afterSave);
		}
		else
		{
			// Unity defers Destroy to the end of the frame, so afterSave still runs while this
			// object exists.
			afterClean();
			afterSave();
		}
	}

	public void EnableDungeon ()
	{
		// Reveals only the room containing the hero, if any, before input is turned on.
		Room room = grid.WorldToRoom(Player.transform.position);
		if (room != null)
			ShowRoom(room);

		Interaction.Enabled = true;
	}

	// Input actions
	public bool TapInteractive (Vector3 position, InteractiveObject draggedObj, bool updateTarget = true)
	{
		// Candidates come nearest first. For each one, the code tries the indicator's own use
		// (only when nothing is dragged), then a use-on-click interactive, then building a
		// Character or InteractiveObject target for the dragged object or for the hero's movement.
		// The first success returns true.
		Ray ray = Camera.main.ScreenPointToRay(position);
		IList<UsableObject> objs = active.GetHitInteractives(ray);
		foreach (var obj in objs)
		{
			// Destroyed Unity objects compare equal to null, so stale keys are skipped.
			if (obj == null)
				continue;

			Target target = new Target(obj.transform.position);

			// Try using as-is
			if (draggedObj == null)
			{
				InteractiveIndicator indicator = GetIndicator(obj);
				// Objects come from the interactives keys, so a registered indicator exists for
				// each.
				if (indicator.Use(_player))
				{
					// OnClickTarget is raised only when updateTarget is set. The use-on-click path
					// below returns without raising it at all.
					if (OnClickTarget != null)
						if (updateTarget)
						OnClickTarget(target);
					return true;
				}
			}

			// Try using as interactive
			InteractiveObject io = obj.GetComponent<InteractiveObject>();
			if (io != null && io.useOnClick)
			{
				if (io.Use(_player))
					return true;
			}

			// Check if valid target
			Character character = obj.GetComponent<Character>();
			// A Character takes precedence over an InteractiveObject. Objects with neither cannot
			// be targeted and move on to the next hit.
			if (character != null)
				target = new Target(character);
			else if (io != null)
				target = new Target(io);
			else
				continue;

			// Call throw callbacks and update target
			if (draggedObj != null)
			{
				if (draggedObj.UseWith(_player, target))
				{
					if (OnClickTarget != null)
						if (updateTarget)
						OnClickTarget(target);
					return true;
				}
			}
			else
			{
				CharacterBehaviour cb = _player.GetComponent<CharacterBehaviour>();
				if (cb.SetTarget(target))
				{
					if (OnClickTarget != null)
						if (updateTarget)
						OnClickTarget(target);
					return true;
				}
			}
		}

		Vector3 hit;
		// Ground fallback: only a cell in an explored room that is not marked NonWalkable can
		// become a target.
		if (Utils.IntersectRayZeroPlane(ray, out hit))
		{
			Cell cell = grid.WorldToCell(hit);
			if (cell != null && cell.room != null && cell.room.explored && !cell.IsAnyType(Cell.Type.NonWalkable))
			{
				Target target = new Target(cell.ToWorld());

				if (draggedObj != null)
				{
					if (draggedObj.UseWith(_player, target))
					{
						if (OnClickTarget != null)
							if (updateTarget)
							OnClickTarget(target);
						return true;
					}
				}
				else
				{
					CharacterBehaviour cb = _player.GetComponent<CharacterBehaviour>();
					if (cb.SetTarget(target))
					{
						if (OnClickTarget != null)
							if (updateTarget)
							OnClickTarget(target);
						return true;
					}
				}
			}
		}

		// Reached only when no object and no ground cell accepted the tap.
		MasterAudio.PlaySound3DAtVector3(AudioParameters.MissClick, Camera.main.transform.position);
		if (missClickEffectPrefab != null)
		{
			Instantiate(missClickEffectPrefab, Camera.main.ScreenToWorldPoint(position), Camera.main.transform.rotation);
		}
		return false;
	}

	public void ShowInteractiveIndicators (ConsumableBehaviour consumable)
	{
		// Like SetInteractiveActive, but it reads activity from activeInHierarchy, and an inactive
		// object stays visible only if its indicator was already active. A null consumable resets
		// the selection to None.
		activeConsuType = consumable == null ? ConsumableType.None : consumable.type;
		foreach (var pair in interactives)
		{
			UsableObject obj = pair.Key;
			InteractiveIndicator indicator = pair.Value;

			ConsumableType objConsuType = obj.GetUsableTypes();
			bool active = obj.gameObject.activeInHierarchy;
			bool enable = active && (objConsuType & activeConsuType) == activeConsuType;
			bool visible = (!active && indicator.IsActive) || (enable && activeConsuType != ConsumableType.None);

			indicator.SetEnabled(enable);
			indicator.SetVisible(visible);
		}
	}

	// Utils
	public IList<UsableObject> GetHitInteractives (Ray ray)
	{
		// Sorted by hit distance, nearest first. The comparator never reports equality, so two
		// hits at the same distance are both kept instead of Add throwing on a duplicate key.
		SortedList<float, UsableObject> hits = new SortedList<float, UsableObject>(new InteractiveHitComparator ());
		foreach (var pair in interactives)
		{
			InteractiveIndicator indicator = pair.Value;

			float distanceHit;
			if (indicator.Hit(ray, out distanceHit))
				hits.Add(distanceHit, pair.Key);
		}
		return hits.Values;
	}

	/// <summary>
	/// A position is valid only on an enabled, walkable cell in the hero's current room, and
	/// farther than the square root of sqrThreshold from every interactive and every invalid point.
	/// Distances are full 3D. Example: an object 0.7 away gives 0.49, which is below 0.6, so the
	/// position is rejected.
	/// </summary>
	public bool IsValidInteractivePosition (Vector3 position, IEnumerable<Vector3> invalid=null, float sqrThreshold=0.6f)
	{
		Cell cell = grid.WorldToCell(position);
		if (cell == null || !cell.Walkable || !cell.Enabled)
			return false;
		
		GameObject player = Dungeon.active.Player;
		if (cell.room != grid.WorldToRoom(player.transform.position))
			return false;
		
		foreach (UsableObject obj in interactives.Keys)
		{
			if (Vector3.SqrMagnitude(obj.transform_cached.position - position) < sqrThreshold)
				return false;
		}

		if (invalid == null)
			return true;
		
		foreach (Vector3 v in invalid)
		{
			if (Vector3.SqrMagnitude(v - position) < sqrThreshold)
				return false;
		}

		return true;
	}

	public bool InSameRoom (GameObject a, GameObject b)
	{
		return InSameRoom(a.transform.position, b.transform.position);
	}

	/// <summary>
	/// Positions outside the grid or in cells without a room are never in the same room.
	/// </summary>
	public bool InSameRoom (Vector3 a, Vector3 b)
	{
		Cell ca = grid.WorldToCell(a);
		Cell cb = grid.WorldToCell(b);
		return ca != null && ca.room != null &&
			cb != null && cb.room != null &&
			ca.room == cb.room;
	}
	
	/// <summary>
	/// Returns false when the room is already shown or appearing. It marks the room explored and
	/// widens bounds before raising OnRoomShowing. Calling it during a hide switches the state to
	/// Showing, which stops the hide coroutine without deactivating the room.
	/// </summary>
	public bool ShowRoom (Room room)
	{
		if (room.visibility == Room.Visibility.Shown || room.visibility == Room.Visibility.Showing)
			return false;

		room.explored = true;
		bounds.Encapsulate(room.bounds);
		if (OnRoomShowing != null)
			OnRoomShowing(room);

		StartCoroutine(AnimateRoomAppear(room, room.gameObject));
		return true;
	}

	/// <summary>
	/// Returns false when already hidden or hiding. It leaves explored and bounds as they are.
	/// </summary>
	public bool HideRoom(Room room)
	{
		if (room.visibility == Room.Visibility.Hidden || room.visibility == Room.Visibility.Hiding)
			return false;

		StartCoroutine(AnimateRoomDisappear(room, room.gameObject));
		return true;
	}

	/// <summary>
	/// Skips animation and places the room at rest height 0. Because visibility becomes Shown, any
	/// running appear or hide coroutine exits without finishing its own steps.
	/// </summary>
	public bool ShowRoomImmediate (Room room)
	{
		GameObject go = room.gameObject;
		go.SetActive(true);
		room.visibility = Room.Visibility.Shown;
		room.explored = true;
		bounds.Encapsulate(room.bounds);
		Vector3 pos = go.transform.position;
		pos.y = 0;
		go.transform.position = pos;
		if (OnRoomShown != null)
			OnRoomShown(room);
		return true;
	}

	/// <summary>
	/// Uses the same -10 height the hide animation ends at, so a later animated show starts from
	/// there.
	/// </summary>
	public bool HideRoomImmediate (Room room)
	{
		GameObject go = room.gameObject;
		go.SetActive(false);
		room.visibility = Room.Visibility.Hidden;
		Vector3 pos = go.transform.position;
		pos.y = -10;
		go.transform.position = pos;
		if (OnRoomHidden != null)
			OnRoomHidden(room);
		return true;
	}

	/// <summary>
	/// The loop runs only while the room is still Showing, so a HideRoom midway takes over.
	/// Example: with duration 0.3 and elapsed 0.15, the height is lerped from its start toward 0 by
	/// curve(0.5).
	/// </summary>
	IEnumerator AnimateRoomAppear (Room room, GameObject go)
	{
		room.visibility = Room.Visibility.Showing;
		go.SetActive(true);
		Vector3 position = go.transform.position;
		float start = position.y;
		float end = 0;
		for (float elapsed = 0; room.visibility == Room.Visibility.Showing; elapsed += Time.deltaTime)
		{
			float t = appearCurve.Evaluate(elapsed / duration);
			position.y = Mathf.Lerp(start, end, t);
			go.transform.position = position;
			if (t >= 1)
				break;
			yield return null;
		}

		// Skipped if another call changed visibility during the animation. OnRoomShown fires
		// before the state becomes Shown.
		if (room.visibility == Room.Visibility.Showing)
		{
			if (OnRoomShown != null)
				OnRoomShown(room);
			room.visibility = Room.Visibility.Shown;
		}
	}

	/// <summary>
	/// The curve is read backwards: (duration - elapsed) / duration starts at 1 and falls to 0.
	/// With duration 0.3 and elapsed 0.3, curve(0) gives t = 0 and the room reaches -10.
	/// </summary>
	IEnumerator AnimateRoomDisappear (Room room, GameObject go)
	{
		room.visibility = Room.Visibility.Hiding;
		Vector3 position = go.transform.position;
		float start = position.y;
		float end = -10;
		for (float elapsed = 0; room.visibility == Room.Visibility.Hiding; elapsed += Time.deltaTime)
		{
			float t = appearCurve.Evaluate((duration - elapsed) / duration);
			position.y = Mathf.Lerp(end, start, t);
			go.transform.position = position;
			if (t <= 0)
				break;
			yield return null;
		}

		// The room is deactivated only if no show request interrupted the hide.
		if (room.visibility == Room.Visibility.Hiding)
		{
			go.SetActive(false);
			if (OnRoomHidden != null)
				OnRoomHidden(room);
			room.visibility = Room.Visibility.Hidden;
		}
	}

	/// <summary>
	/// Lands near the object's current position.
	/// </summary>
	public void ThrowToGround (InteractiveObject obj)
	{
		ThrowToGround(obj, obj.transform.position);
	}

	/// <summary>
	/// Landing spots of throws still in flight, passed as invalid positions so simultaneous throws
	/// avoid each other. Each is removed when its throw completes.
	/// </summary>
	List<Vector3> _position_cache = new List<Vector3>();
	public void ThrowFromChest(InteractiveObject obj, bool addToCache = false)
	{
		Vector3 target = GetThrowPosition(obj.transform.position, _position_cache);
		_position_cache.Add(target);
		throws.ThrowFromChest(obj, target, 0, (o) => {
			obj.AddToWorld(target, true);
			_position_cache.Remove(target);
		});
	}


	public void ThrowToGround (InteractiveObject obj, Vector3 targetPosition)
	{
		Vector3 target = GetThrowPosition(targetPosition, _position_cache);
		_position_cache.Add(target);
		throws.ThrowToGround(obj, target, 0, (o) => {
			obj.AddToWorld(target, true);
			_position_cache.Remove(target);
		});
	}

	/// <summary>
	/// Samples random x/z offsets around the target, biased 0.5 units toward the hero (no bias when
	/// the hero stands on the target), until a valid position is found. The spread shrinks as
	/// attempts grow: at i = 0 the scale is 1 and variance 2.5, and at i = 500 the scale is
	/// 0.75^0.2 ≈ 0.944 and variance ≈ 2.43. After 1001 attempts it returns targetPosition
	/// unchanged. Sampled results keep y at 0.
	/// </summary>
	Vector3 GetThrowPosition (Vector3 targetPosition, List<Vector3> invalid = null)
	{
		Vector3 targetedPosition = Vector3.zero;

		Vector3 bias = 0.5f * Vector3.Normalize(Player.transform.position - targetPosition);
		for (int i=0; ; i++)
		{
			float u = i / 1000.0f;
			float scale = Mathf.Pow(1 - u * u, 0.2f);
			float variance = 1.25f * (1 + scale);
			targetedPosition.x = targetPosition.x + Sampling.Gaussian(bias.x, variance);
			targetedPosition.z = targetPosition.z + Sampling.Gaussian(bias.z, variance);
			if (i > 1000)
			{
				targetedPosition = targetPosition;
				break;
			}
			if (IsValidInteractivePosition(targetedPosition, invalid))
				break;
		}

		return targetedPosition;
	}

	/// <summary>
	/// After the flight, the object is parented under the inventory and deactivated only if the
	/// inventory now holds it.
	/// </summary>
	public void ThrowToConsubar (InteractiveObject obj)
	{
		throws.ThrowToConsubar(obj,
			(o) => {
				if (inventory.Contains(o))
				{
					obj.transform.parent = inventory.transform;
					obj.gameObject.SetActive(false);
				}
			}
		);
	}

	public void ThrowXP (int xp, Vector3 targetPos)
	{
		// Gives nothing for non-positive XP or a hero at the level cap. Without a hero, the cap
		// check is skipped.
		if (xp <= 0 || Character != null && Character.level >= Character.levelCap)
			return;

		// Not recorded in _position_cache, so concurrent throws may choose this spot too.
		Vector3 targetedPosition = GetThrowPosition(targetPos);

		GameObject obj;
		CreateXp(xp, out obj);
		obj.transform.position = targetPos;
		InteractiveObject iobj = obj.GetComponent<InteractiveObject>();

		throws.ThrowToGround(iobj, targetedPosition, 0, (o) => {
			iobj.AddToWorld(targetedPosition, true);
		});
	}

	/// <summary>
	/// Splits value across the gold denominations, which are the table costs sorted ascending.
	/// distrib is read as a count per sorted value, index for index. Each coin is created, bound to
	/// fresh gold data and recorded in the dungeon data.
	/// </summary>
	public void CreateGold (int value, out List<GameObject> gos)
	{
		gos = new List<GameObject>();

		IDataStorage db = DB.Instance;

		IList<LTGameObject> entries = lootGold.GetEntries();
		int[] values = new int[entries.Count];
		for (int i=0; i<values.Length; i++)
			values[i] = entries[i].cost;
		Array.Sort(values);

		int[] distrib = Sampling.DistributeTopDown(values, 0, value);

		for (int i=0; i<distrib.Length; i++)
		for (int r=0; r<distrib[i]; r++)
		{
			// Matches by cost, so entries with equal cost always resolve to the first one.
			LTGameObject entry = entries.FirstOrDefault(e => {return (e.cost == values[i]);});
			if (entry != null)
			{
				IGoldData data = db.CreateGold();
				data.value = values[i];
				data.type = GoldType.Gold;

				GameObject prefab = Utils.LoadPrefab(entry.name);
				GameObject go = Instantiate(prefab);

				GoldBehaviour beh = go.GetComponent<GoldBehaviour>();
				DataStore.Caretaker<IGoldData>.Initialize(beh, data);

				DungeonState.ddata.addGold(data);
				gos.Add(go);
			}
			else
			{
				Debug.LogError("Could not find gold with value: " + values[i]);
			}
		}
	}

	/// <summary>
	/// Each gem is worth 1 and uses one fixed prefab.
	/// </summary>
	public void CreateGems (int count, out List<GameObject> gos)
	{
		gos = new List<GameObject>();

		IDataStorage db = DB.Instance;

		for (int i=0; i<count; i++)
		{
			IGoldData data = db.CreateGold();
			data.value = 1;
			data.type = GoldType.Gems;
			
			GameObject prefab = Utils.LoadPrefab("herotailA_pre");
			GameObject go = Instantiate(prefab);
			
			GoldBehaviour beh = go.GetComponent<GoldBehaviour>();
			DataStore.Caretaker<IGoldData>.Initialize(beh, data);
			
			DungeonState.ddata.addGold(data);
			gos.Add(go);
		}
	}

	/// <summary>
	/// The XP prefab must carry an Originator&lt;IGoldData&gt;, which is bound to new data of type
	/// Xp.
	/// </summary>
	public void CreateXp (int value, out GameObject go)
	{
		IDataStorage db = DB.Instance;
		
		IGoldData data = db.CreateGold();
		data.value = value;
		data.type = GoldType.Xp;

		go = Instantiate(xpPrefab);

		Originator<IGoldData> generator = go.GetComponent<Originator<IGoldData>>();
		DataStore.Caretaker<IGoldData>.Initialize(generator, data);
		
		DungeonState.ddata.addGold(data);
	}

	public void CreateItem (string prefab, out GameObject go)
	{
		CreateItem(Utils.LoadPrefab(prefab), out go);
	}

	public void CreateItem (LTGameObject loot, out GameObject go)
	{
		GameObject prefab = loot.Load();
		// Gold loot takes its value from the entry's cost. Other loot becomes an item at the
		// entry's item level.
		if (loot.type == ItemType.Gold)
		{
			IGoldData data = Factory.CreateGold(prefab);
			data.value = loot.cost;

			go = Instantiate(prefab);
			Factory.CreateGoldFromData(go, data);
			DungeonState.ddata.addGold(data);
		}
		else
		{
			IItemData data = Factory.CreateItem(prefab);
			data.level = loot.ilevel;
			
			go = Instantiate(prefab);
			Factory.CreateItemFromData(go, data);
			
			DungeonState.ddata.addItem(data);
		}
	}

	/// <summary>
	/// Unlike the loot overload, this leaves the item level at whatever Factory.CreateItem
	/// produced.
	/// </summary>
	public void CreateItem (GameObject prefab, out GameObject go)
	{
		IItemData data = Factory.CreateItem(prefab);

		go = Instantiate(prefab);
		Factory.CreateItemFromData(go, data);
		
		DungeonState.ddata.addItem(data);
	}

	public void CreateTrap (GameObject prefab, out GameObject go)
	{
		ITrapData data = Factory.CreateTrap(prefab);

		go = Instantiate(prefab);
		Factory.CreateTrapFromData(go, data);

		DungeonState.ddata.addTrap(data);
	}

	public void ThrowRandomItem (Vector3 position)
	{
		if (lootRandomItem == null)
			return;

		// Queries one entry against throwCache but passes cacheThrown as false, so the cache is
		// not refreshed here.
		ThrowLoot(lootRandomItem, lt => lt.Query(1, 1, throwCache), position);
	}

	public bool SaveState (System.Action done = null)
	{
		// Refuses overlapping saves, returning false. The flag clears only in the storage
		// callbacks.
		if (saving)
			return false;
		saving = true;

		Performance perf = new Performance();
		perf.Start("dungeon-saving");

		IDungeonData data = DungeonState.ddata;

		// Each group copies live object state into its data record before the dungeon record is
		// packed and uploaded.
		var resources = DataStore.Caretaker<IResourceData>.GetOriginators();
		foreach (var peon in resources)
			DataStore.Caretaker<IResourceData>.SaveState(peon);

		var golds = DataStore.Caretaker<IGoldData>.GetOriginators();
		foreach (var peon in golds)
			DataStore.Caretaker<IGoldData>.SaveState(peon);

		var chests = DataStore.Caretaker<IChestData>.GetOriginators();
		foreach (var peon in chests)
			DataStore.Caretaker<IChestData>.SaveState(peon);

		var breakables = DataStore.Caretaker<IBreakableData>.GetOriginators();
		foreach (var peon in breakables)
			DataStore.Caretaker<IBreakableData>.SaveState(peon);

		var doors = DataStore.Caretaker<IDoorData>.GetOriginators();
		foreach (var peon in doors)
			DataStore.Caretaker<IDoorData>.SaveState(peon);

		var rooms = DataStore.Caretaker<IRoomData>.GetOriginators();
		foreach (var peon in rooms)
			DataStore.Caretaker<IRoomData>.SaveState(peon);

		var enemies = DataStore.Caretaker<IEnemyData>.GetOriginators();
		foreach (var peon in enemies)
			DataStore.Caretaker<IEnemyData>.SaveState(peon);

		var items = DataStore.Caretaker<IItemData>.GetOriginators();
		foreach (var peon in items)
			DataStore.Caretaker<IItemData>.SaveState(peon);

		var traps = DataStore.Caretaker<ITrapData>.GetOriginators();
		foreach (var peon in traps)
			DataStore.Caretaker<ITrapData>.SaveState(peon);

		var instance = DataStore.Caretaker<IInstanceData>.GetOriginators();
		foreach (var peon in instance)
			DataStore.Caretaker<IInstanceData>.SaveState(peon);

		var heroes = DataStore.Caretaker<IHeroData>.GetOriginators();
		foreach (var peon in heroes)
			DataStore.Caretaker<IHeroData>.SaveState(peon);

		var dungeons = DataStore.Caretaker<IDungeonData>.GetOriginators();
		foreach (var peon in dungeons)
			DataStore.Caretaker<IDungeonData>.SaveState(peon);

		// Set after every originator has saved, so pack includes all of their updates.
		data.progress = Progress.Progress;
		data.pack();

		IDataStorage db = DB.Instance;
		db.UpdateDungeonAsync(data, () => {
			if (done != null)
				done();
			saving = false;
		}, () => {
			// A failed upload shows a fatal message but still calls done and clears the flag.
			Debug.LogError("Update failed");
			NativeCallbacks.DisplayFatal("Could not connect to server.");
			if (done != null)
				done();
			saving = false;
		});

		// Measures only the synchronous part, because the upload completes later in a callback.
		perf.Stop();

		return true;
	}

	#region Timed Events
	public void StartTimedEvent (ITimedEvent timedEvent)
	{
		if (timedEvent == null)
			return;

		// The tick runs as a coroutine on this component, so it ends when the dungeon object is
		// destroyed.
		StartCoroutine(timedEvent.Tick());
	}
	#endregion

	public void UseSkill (Skill skill)
	{
		StartCoroutine(UseSkillCoroutine(skill));
	}

	/// <summary>
	/// DeInit runs only after Perform's coroutine has finished.
	/// </summary>
	IEnumerator UseSkillCoroutine (Skill skill)
	{
		skill.Init();
		yield return StartCoroutine(skill.Perform());
		skill.DeInit();
	}

	// Helper classes
	class InteractiveHitComparator : IComparer <float>
	{
		/// <summary>
		/// Equal distances compare as greater, so SortedList never sees a duplicate key. The cost
		/// is that lookups by key cannot find an exact match.
		/// </summary>
		public int Compare (float x, float y)
		{
			int result = x.CompareTo(y);
			if (result == 0)
				return 1;
			return result;
		}
	}
}
