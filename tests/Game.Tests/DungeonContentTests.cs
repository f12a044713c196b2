using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// D1, D2, D3, D5, D6: levels generated and built from the tables, the hero's spawn, the objects and doors of a level,
// through the dungeon as the start program joins it (a first start, then the saved game moved as GameState does).
[Collection("engine")]
public class DungeonContentTests
{
	// A first start, then the saved game moved to that level the way the game's own code moves it.
	static Character ToLevel(int level)
	{
		Play.Hero();
		// Time for the first start to settle before the level is changed.
		Engine.Run(4f);
		GameState.NextDungeon(level);
		// Both scenes must load in turn: the loading screen, then the maze.
		Assert.True(Play.RunUntil("loading_screen"));
		Assert.True(Play.RunUntil("maze_03d"));
		// The dungeon and its player are built some steps after the scene loads; 900 steps is the
		// limit.
		for (int i = 0; i < 900 && (Dungeon.active == null || Dungeon.active.Player == null); i++)
			Engine.Step();
		Engine.Run(3f);
		Play.NoPanels(900);
		// Seeded only after arrival, so later rolls repeat for each level whatever the loading
		// used.
		UnityEngine.Random.InitState(level);
		Assert.Equal(level, DungeonState.ddata.level);
		return Dungeon.active.Character;
	}

	static IEnumerable<T> All<T>() where T : Component
	{
		// The true argument includes inactive objects, such as those in rooms not yet shown.
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<T>(true));
	}

	static T At<T>(int col, int row) where T : Component
	{
		// The grid takes the row first; At takes the column first.
		return All<T>().FirstOrDefault(c => Play.CellOf(c) == Dungeon.active.grid.GetCell(row, col));
	}

	static Cell Cell(Room room, DataStore.CoordData c)
	{
		// A room's feature coordinates are relative to its corner, with y as the row.
		return Dungeon.active.grid.GetCell(room.rect.yMin + c.y, room.rect.xMin + c.x);
	}

	// An item made and thrown next to the hero the way a chest or a vase makes and throws its loot.
	static InteractiveObject Throw(string name, Character hero)
	{
		GameObject go;
		Dungeon.active.CreateItem(name, out go);
		go.transform.position = hero.transform.position;
		Dungeon.active.ThrowToGround(go.GetComponent<InteractiveObject>());
		Engine.Run(2f);
		return go.GetComponent<InteractiveObject>();
	}

	// Walks the hero room by room, tapping in each room the door to the next, onto the door outside that room.
	static void WalkTo(Room target, Character hero)
	{
		// A breadth-first search over the rooms. Each reached room maps to the door, in the room
		// before it, through which it is entered; the hero's room is never entered into the map.
		var from = new Dictionary<Room, Cell>();
		var queue = new Queue<Room>(new[] { Play.CellOf(hero).room });
		while (queue.Count > 0 && !from.ContainsKey(target))
			foreach (var door in queue.Dequeue().doors) {
				var next = Room.TryGetNeighborDoor(door).room;
				if (next != Play.CellOf(hero).room && !from.ContainsKey(next)) {
					from[next] = door;
					queue.Enqueue(next);
				}
			}
		var doors = new List<Cell>();
		// A door's room is the room before, and the hero's room has no entry, which ends the walk
		// back.
		for (var room = target; from.ContainsKey(room); room = from[room].room)
			doors.Insert(0, from[room]);
		// Each door is tapped in path order, with 8 seconds to walk to it. If the target was never
		// reached, the list is empty and the assert below fails.
		foreach (var door in doors)
			Play.Tap(Usable(door.gameObject.transform), 8f);
		Assert.Equal(Room.Visibility.Shown, target.visibility);
	}

	static Cell Inside(Room room)
	{
		// The hero must stand on a door cell; the cell taken is the first floor cell of the room
		// across that door.
		return Room.TryGetNeighborDoor(Play.CellOf(Dungeon.active.Character)).GetMajorNeighbors().First(n => n != null && n.room == room && n.IsType(global::Cell.Type.Floor));
	}

	static UsableObject Usable(Component c)
	{
		return c.GetComponent<UsableObject>();
	}

	// What the game logs while that runs.
	static string Logged(System.Action run)
	{
		var log = new StringWriter();
		var old = Console.Out;
		Console.SetOut(log);
		try {
			run();
		} finally {
			Console.SetOut(old);
		}
		return log.ToString();
	}

	// D1: level 3 holds the champion room of Rooms.asset and the trap room that pre_rooms asks from Instance_cnf; tunnels
	// enter a pre-made room only through the doors of its features, and every such door got its door.
	[Fact]
	public void LevelGeneratesWithThePremadeRoomsOfItsTables()
	{
		ToLevel(3);
		var premade = Dungeon.active.Rooms.Where(r => r.isPremade).ToList();

		Assert.Single(premade, r => r.featureData.prefabs.Any(p => p.name == "championroomA_pre"));
		Assert.Single(premade, r => r.featureData.traps.Any(t => t.name == "spikeTrapA__trap"));
		// Level 3 holds five or six rooms, not counting tunnels.
		Assert.InRange(Dungeon.active.Rooms.Count(r => !r.tunnel), 5, 6);
		foreach (var room in premade) {
			Assert.NotEmpty(room.doors);
			foreach (var door in room.doors) {
				// Every door of a pre-made room stands on one of the doors its feature lists.
				Assert.Contains(room.featureData.doors, d => Cell(room, d.coord) == door);
				Assert.NotNull(door.gameObject.GetComponent<DoorBehaviour>());
			}
			foreach (var prefab in room.featureData.prefabs)
				Assert.Equal(prefab.name + "(Clone)", Cell(room, prefab.coord).gameObject.name);
		}
	}

	// D1's editor tool generates every level from the same tables: rooms, the trap rooms pre_rooms asks for, tunnels.
	[Fact]
	public void GeneratorToolGeneratesEveryLevel()
	{
		var flags = BindingFlags.NonPublic | BindingFlags.Instance;
		for (int level = 1; level <= 16; level++) {
			Engine.Reset();
			// The tool reads the private fields dvData and genData below; renaming them breaks
			// this test.
			var tool = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/tools/DungeonGeneratorTest")).GetComponent<DungeonGeneratorTest>();
			tool.level = level;
			Engine.Step();
			Input.SetKey(KeyCode.Space);
			// The Space key, held on this step, starts the generation.
			Engine.Step();

			var dvData = (DVData)typeof(DungeonGeneratorTest).GetField("dvData", flags).GetValue(tool);
			var genData = (DungeonGenerator.GOData)typeof(DungeonGeneratorTest).GetField("genData", flags).GetValue(tool);
			Assert.True(genData.rects.Count >= dvData.roomCount, "level " + level);
			Assert.NotNull(genData.paths);
			// There is exactly one trap room when any pre-made room is asked for, and none
			// otherwise.
			Assert.Equal(Math.Min(1, dvData.preroomCount), genData.rects.Count(r => r.featureData != null && r.featureData.traps.Any()));
		}
	}

	// D2: the saved content of a level stands in its cells as the prefabs the tables name: chests (the big one too),
	// the mini instances, the traps and the rock of the trap room, the pre-made rooms' props, trap doors; decoration.
	[Fact]
	public void LevelBuildsItsContentIntoObjects()
	{
		ToLevel(5);
		var dd = DungeonState.ddata;

		for (int i = 0; i < dd.chestCount; i++) {
			var chest = At<ChestBehaviour>(dd.chest(i).x, dd.chest(i).y);
			Assert.Equal(dd.chest(i).large ? "chest_bigA_pre(Clone)" : "chestA_pre(Clone)", chest.name);
		}
		Assert.Contains(Enumerable.Range(0, dd.chestCount), i => dd.chest(i).large);
		for (int i = 0; i < dd.instanceCount; i++)
			Assert.Equal(dd.instance(i).name + "(Clone)", At<InteractiveObject>(dd.instance(i).x, dd.instance(i).y).name);
		for (int i = 0; i < dd.trapCount; i++)
			Assert.Equal(dd.trap(i).name + "(Clone)", At<InteractiveObject>(dd.trap(i).x, dd.trap(i).y).name);
		Assert.Contains(Enumerable.Range(0, dd.trapCount), i => dd.trap(i).name == "rock_breakableA_pre");
		Assert.NotEmpty(All<ManalampBehaviour>());
		Assert.NotEmpty(All<HintBehaviour>());
		Assert.NotEmpty(All<TrapDoorBehaviour>());

		var trapRoom = Dungeon.active.Rooms.Single(r => r.isPremade && r.featureData.traps.Any());
		Assert.All(trapRoom.doors, d => Assert.NotNull(d.gameObject.GetComponent<TrapDoorBehaviour>()));
		var deco = Dungeon.active.GetComponentsInChildren<DecoBehaviour>(true);
		Assert.NotEmpty(deco);
		// Each decoration shows exactly one of its first group's variants.
		Assert.All(deco, d => Assert.Equal(1, d.groups[0].transform.Cast<Transform>().Count(c => c.gameObject.activeSelf)));
	}

	// D3: a new hero from the tables stands at the entrance and is greeted; the first level is unlocked.
	[Fact]
	public void NewHeroSpawnsAtTheEntranceFromTheTables()
	{
		Play.FirstStart();
		string greeting = null;
		// The greeting may take up to 300 steps to appear.
		for (int i = 0; i < 300 && greeting == null; i++) {
			Engine.Step();
			greeting = Play.All<TMPro.TextMeshProUGUI>().Select(t => t.text).FirstOrDefault(t => t == "Welcome, hero!");
		}

		Assert.NotNull(greeting);
		var hdata = DungeonState.hdata;
		Assert.Contains(hdata.name, Constants.HERO_NAMES);
		Assert.Equal(Configurations.FindParameter<int>("base_hitpoints"), hdata.attributesBase[(int)DataStore2.Attribute.Hitpoints]);
		Assert.Equal(Configurations.FindParameter<int>("base_mana"), hdata.attributesBase[(int)DataStore2.Attribute.Mana]);
		// The base health is the Upgrade_cnf value in column "0" of the Health row.
		Assert.Equal(Configurations.FindValue<int>(Query.Create("Upgrade_cnf", "Health").Get("0")), hdata.attributesBase[(int)DataStore2.Attribute.Health]);
		Assert.True(Play.CellOf(Dungeon.active.Character).IsType(global::Cell.Type.StartingPoint));
		Assert.Equal(1, DungeonState.ddata.resources.levelUnlocked);
	}

	// D5: in the first room of level 6 the hero picks up gold (the HUD follows), breaks the vase, drinks the health lamp
	// when hurt, and picks up the XP and an item thrown to him.
	[Fact]
	public void HeroUsesTheObjectsOfARoom()
	{
		var hero = ToLevel(6);
		var room = Play.CellOf(hero).room;
		var inventory = Dungeon.active.Inventory;

		Play.Tap(Usable(Play.All<GoldBehaviour>().First(g => Play.CellOf(g).room == room)));
		Assert.Equal(5, inventory.gold);
		Assert.Contains(Play.All<TMPro.TextMeshProUGUI>(), t => t.gameObject.name == "Gold" && t.text == "5");

		var vase = Play.All<BreakableBehaviour>().First(b => Play.CellOf(b).room == room);
		Play.Tap(Usable(vase));
		Assert.True(vase.Broken);

		// The hero is hurt first, so the lamp has something to heal.
		hero.TakeDamage(new Damage(10, DamageType.Pure));
		float hurt = hero.hitpoints;
		Play.Tap(Usable(Play.All<HealthLampBehaviour>().First(l => Play.CellOf(l).room == room)));
		Assert.True(hero.hitpoints > hurt);

		Dungeon.active.ThrowXP(7, hero.transform.position);
		Engine.Run(2f);
		Play.Tap(Usable(Play.All<XPBehaviour>().First()));
		Assert.Equal(7, hero.xp);

		var item = Throw("consu_bottleA__setA_001_geo_pre", hero);
		// The item may already have been picked up on landing; it is tapped only if it still lies
		// in the world.
		if (item.InWorld)
			Play.Tap(item);
		Assert.True(inventory.Contains(item));
	}

	// D6: in level 5 the vault's door is locked; a key found in the level (the game makes it as a chest makes loot),
	// chosen in the consumable bar and tapped on the door, opens it; the hero walks in and opens the chest inside.
	[Fact]
	public void KeyOpensTheLockedDoorOfTheVault()
	{
		var hero = ToLevel(5);
		var vault = Dungeon.active.Rooms.Single(r => r.isPremade && r.featureData.doors.Any(d => d.locked));
		var vaultDoor = vault.doors.Single().gameObject.GetComponent<DoorBehaviour>();
		var outside = Room.TryGetNeighborDoor(vault.doors.Single()).gameObject.GetComponent<DoorBehaviour>();
		// The hero goes through his room's door into the room outside the vault, then up to the
		// vault.
		Play.Tap(Usable(Play.All<DoorBehaviour>().First(d => Play.CellOf(d).room == Play.CellOf(hero).room && Room.TryGetNeighborDoor(Play.CellOf(d)).room == Play.CellOf(outside).room)));
		Play.Tap(Usable(outside), 8f);
		Assert.Equal(Room.Visibility.Shown, vault.visibility);
		var key = Throw("keyA__setA_001_geo_pre", hero);
		if (key.InWorld)
			Play.Tap(key);
		Assert.True(Dungeon.active.Inventory.Contains(key));
		Play.Tap(Usable(outside));
		// Tapping the outside door only walks the hero onto its cell; the vault door stays locked
		// and its cell stays blocked.
		Assert.Same(Play.CellOf(outside), Play.CellOf(hero));
		Assert.True(vaultDoor.Locked);
		Assert.False(Play.CellOf(vaultDoor).Walkable);

		Play.NoPanels(900);
		// The key is picked in the bar, so the tap on the door uses it, and it is consumed.
		Commands.Run("press ConsubarSlotContent(Clone)");
		Play.Tap(Usable(vaultDoor));
		Assert.False(vaultDoor.Locked);
		Assert.False(Dungeon.active.Inventory.Contains(key));

		Play.Tap(Play.CellOf(vaultDoor).GetNeighbor(NeighborMask.North));
		Assert.Same(vault, Play.CellOf(hero).room);
		var chest = Play.All<ChestBehaviour>().Single(c => Play.CellOf(c).room == vault);
		int gold = Play.All<GoldBehaviour>().Count();
		Play.Tap(Usable(chest));
		Assert.True(Play.All<GoldBehaviour>().Count() > gold);
	}

	// D6: the champion room of level 3 locks its door and keeps its gate shut while its champions live.
	[Fact]
	public void ChampionRoomLocksItsDoorWhileItsChampionsLive()
	{
		var hero = ToLevel(3);
		var room = Dungeon.active.Rooms.Single(r => r.isPremade && r.featureData.prefabs.Any(p => p.name == "championroomA_pre"));
		WalkTo(room, hero);
		var gate = Play.CellOf(All<EnemyObstacleBehaviour>().Single());
		Assert.False(gate.Walkable);

		Play.Tap(Inside(room), 2f);
		Assert.Same(room, Play.CellOf(hero).room);
		var door = room.doors.Single().gameObject.GetComponent<DoorBehaviour>();
		Assert.True(door.Locked);

		foreach (var champion in Play.All<EnemyBehaviour>().Where(e => Play.CellOf(e).room == room).ToList()) {
			champion.GetComponent<Character>().TakeDamage(new Damage(1000, DamageType.Pure));
			champion.gameObject.SetActive(false);	// as an enemy's EnemyDeath does once it died
		}
		// Time for the room to see that its champions are gone and to open.
		Engine.Run(5f);
		Assert.False(door.Locked);
		Assert.True(gate.Walkable);
	}

	// D6: the dragon's room of level 16 shuts behind the hero and the dragon drops in; its death makes the hero champion.
	[Fact]
	public void BossRoomShutsAndTheDragonDropsIn()
	{
		var hero = ToLevel(16);
		var room = Dungeon.active.Rooms.Single(r => r.isPremade && r.featureData.prefabs.Any(p => p.name == "bossroomA_pre"));
		WalkTo(room, hero);
		Play.Tap(Inside(room), 5f);

		var dragon = Play.All<EnemyBehaviour>().Single(e => e.name == "dragonA__setA_001_rig_pre(Clone)");
		Assert.Same(room, Play.CellOf(dragon).room);
		Assert.All(room.doors, d => Assert.True(d.gameObject.GetComponent<DoorBehaviour>().Locked));
		dragon.GetComponent<Character>().TakeDamage(new Damage(100000, DamageType.Pure));
		// Time for the death to make the hero champion.
		Engine.Run(1f);
		Assert.True(hero.GetComponent<CharacterBehaviour>().Champion);
	}

	// The rules under those jobs: every level builds from its tables; a key opens only a locked door and is kept when the
	// door was not locked; a big chest's loot is the key (the only loot its zero budget admits), a chest's is gold.
	[Fact]
	public void EveryLevelBuildsFromItsTables()
	{
		// Anything logged while levels 2 to 15 load is captured and checked below for errors.
		var log = new StringWriter();
		var old = Console.Out;
		Console.SetOut(log);
		try {
			Play.Hero();
			for (int level = 2; level <= 15; level++) {
				GameState.NextDungeon(level);
				Assert.True(Play.RunUntil("loading_screen"));
				Assert.True(Play.RunUntil("maze_03d"));
				Engine.Run(1f);
				Assert.Equal(level, DungeonState.ddata.level);
				Assert.NotNull(Dungeon.active.Player);
			}
		} finally {
			Console.SetOut(old);
		}
		Assert.DoesNotContain("Error", log.ToString());
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void KeyOpensOnlyALockedDoor()
	{
		var hero = ToLevel(5);
		var vault = Dungeon.active.Rooms.Single(r => r.isPremade && r.featureData.doors.Any(d => d.locked));
		var inside = vault.doors.Single().gameObject.GetComponent<InteractiveObject>();
		var outside = Room.TryGetNeighborDoor(vault.doors.Single()).gameObject.GetComponent<InteractiveObject>();
		// Both rooms are shown at once, without walking there.
		Dungeon.active.ShowRoomImmediate(vault);
		Dungeon.active.ShowRoomImmediate(outside.Owner.room);
		var key = Throw("keyA__setA_001_geo_pre", hero);

		// The outside door is not locked, so the key does nothing there and is kept.
		Assert.False(key.UseWith(hero.gameObject, new Target(outside)));
		Assert.True(inside.GetComponent<DoorBehaviour>().Locked);
		Assert.True(key.UseWith(hero.gameObject, new Target(inside)));
		Assert.False(inside.GetComponent<DoorBehaviour>().Locked);
		Assert.True(inside.Owner.Walkable);
		// Once the door is open, the key cannot be used on it again.
		Assert.False(key.UseWith(hero.gameObject, new Target(inside)));
	}

	[Fact]
	public void BigChestGivesTheKeyAndAChestGivesGold()
	{
		var hero = ToLevel(5);
		var dd = DungeonState.ddata;
		var big = All<ChestBehaviour>().Single(c => c.name == "chest_bigA_pre(Clone)");
		foreach (var chest in new[] { big, All<ChestBehaviour>().First(c => c != big) }) {
			Dungeon.active.ShowRoomImmediate(Play.CellOf(chest).room);
			// The counts before opening the chest: anything past them is the chest's loot.
			int golds = dd.goldCount, items = dd.itemCount;
			chest.GetComponent<InteractiveObject>().Use(hero.gameObject);
			// Time for the loot to be thrown and saved.
			Engine.Run(3f);
			var thrown = Enumerable.Range(items, dd.itemCount - items).Select(i => dd.item(i).name).ToList();
			if (chest == big) {
				Assert.Equal(new[] { "keyA__setA_001_geo_pre" }, thrown);
				Assert.Equal(golds, dd.goldCount);
			} else {
				Assert.True(dd.goldCount > golds);
			}
		}
	}

	// A door with no door beside it (here a cage door set on a floor cell of the first room) opens as a unit enters its
	// cell and closes as it leaves; locked with the unit in it, it shuts; unlocked, it opens for the unit again.
	[Fact]
	public void ADoorWithoutAPartnerClosesLocksAndUnlocks()
	{
		var hero = Play.Hero().gameObject;
		var cell = Play.At(19, 7);
		var door = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Special/door_cageA_pre"), cell.ToWorld(), Quaternion.identity).GetComponent<DoorBehaviour>();
		// Reserve then Enter stands for a unit arriving on the cell; Free then Leave, for it
		// going.
		cell.Reserve(hero, 1);
		cell.Enter();
		Assert.True(door.open);
		cell.Free(hero);
		cell.Leave();
		Assert.False(door.open);

		cell.Reserve(hero, 1);
		cell.Enter();
		// Locked with the unit on its cell, the door shuts all the same.
		door.Lock(cell);
		Assert.True(door.Locked);
		Assert.False(door.open);
		door.Unlock(cell);
		Assert.False(door.Locked);
		Assert.True(door.open);
	}

	// D6: a boss room whose boss is gone (as in a saved level where the dragon died) lets the hero walk in, with no drop.
	[Fact]
	public void BossRoomWithoutItsBossLetsTheHeroIn()
	{
		var hero = Camp.Hero();
		var boss = new GameObject("boss room");
		boss.transform.position = Play.At(6, 9).ToWorld();
		boss.AddComponent<BossRoomBehaviour>();
		Engine.Run(1f);

		// Errors raised in the hole room are caught in the log rather than thrown to the test.
		string log = Logged(() => { Camp.WalkToTheHoleRoom(); Play.Tap(Play.At(6, 9), 3f); });
		Assert.Same(Play.At(6, 9).room, Play.CellOf(hero).room);
		Assert.DoesNotContain("Exception", log);
	}

	// D5: the camera focuses on a vase that is destroyed before the focus ends: the camera stays where it got to.
	[Fact]
	public void CameraFocusOnAnObjectThatGoesStops()
	{
		Play.Hero();
		var camera = Camera.main.GetComponent<CameraMovementDungeon>();
		var vase = Play.All<BreakableBehaviour>().First().gameObject;
		camera.Focus(vase.transform, Vector2.zero, 0.25f);
		// Destroyed after 0.1 of the focus's 0.25 seconds, while the focus is still running.
		Engine.Run(0.1f);
		UnityEngine.Object.Destroy(vase);

		string log = Logged(() => Engine.Run(1f));
		Assert.DoesNotContain("Exception", log);
	}

	// J13: a moving blade set to run west (its cells lie the other way round) sweeps to and fro between its end cells.
	[Fact]
	public void BladeRunningWestSweepsBetweenItsEnds()
	{
		Play.Hero();
		var cell = Play.At(18, 5);
		var prefab = Resources.Load<GameObject>("Prefabs/Traps/bladeA__trap");
		var trap = UnityEngine.Object.Instantiate(prefab, cell.ToWorld(), Quaternion.identity);
		trap.GetComponent<MovingBladeTrapBehaviour>().direction = NeighborMask.West;
		trap.GetComponent<InteractiveObject>().AddToWorld(cell.ToWorld(), true);
		DataStore.Factory.CreateTrapFromData(trap, DataStore.Factory.CreateTrap(prefab));
		// The blade is the trap's last child.
		var blade = trap.transform.GetChild(trap.transform.childCount - 1);

		var xs = new List<float>();
		for (int i = 0; i < 120; i++) {
			Engine.Step();
			xs.Add(blade.position.x);
		}
		// The blade runs from one cell's width before the trap's cell to one cell's width past it.
		Assert.Equal(cell.ToWorld().x - 1f, xs.Min(), 2);
		Assert.Equal(cell.ToWorld().x + 1f, xs.Max(), 2);
		// Successive positions differ by less than 0.5, so the blade sweeps back and forth and
		// never jumps from one end to the other.
		Assert.All(xs.Skip(1).Zip(xs), p => Assert.True(Math.Abs(p.First - p.Second) < 0.5f));
	}

	// J13: a wall frog fires down the column of the hero, four cells off; its bullet, still flying when the frog's
	// interval (here half a second) ends, flies on and hits him.
	[Fact]
	public void WallFrogBulletFliesOnPastItsInterval()
	{
		var hero = Play.Hero();
		var wall = Play.At(16, 3);
		Assert.True(wall.IsType(global::Cell.Type.Wall));
		var prefab = Resources.Load<GameObject>("Prefabs/Traps/wall_frog__trap");
		var trap = UnityEngine.Object.Instantiate(prefab, wall.ToWorld(), Quaternion.identity);
		// The trap is added while inactive and started when activated, as a trap in a room that
		// has not yet shown.
		trap.SetActive(false);	// as in its room before the room shows
		trap.GetComponent<WallFrogBehaviour>().bulletInterval = 0.5f;
		trap.GetComponent<InteractiveObject>().AddToWorld(wall.ToWorld(), true);
		DataStore.Factory.CreateTrapFromData(trap, DataStore.Factory.CreateTrap(prefab));
		trap.SetActive(true);
		float hitpoints = hero.hitpoints;

		Engine.Run(2f);
		Assert.True(hero.hitpoints < hitpoints);
	}

	// J13: a combine's blade (held still) hits the hero 0.2 from its edge, inside its radius of 0.25, and not 0.4 from it.
	[Fact]
	public void CombineHitsWithinItsRadius()
	{
		var hero = Play.Hero();
		var trap = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Traps/trap_bladeB_GRP"), hero.transform.position + new Vector3(0.4f, 0f, -0.75f), Quaternion.identity);
		// A speed of 0 holds the blade still, so only the distance decides whether it hits.
		trap.GetComponent<Rotate>().speed = 0f;
		float hitpoints = hero.hitpoints;
		Engine.Run(1f);
		Assert.Equal(hitpoints, hero.hitpoints);

		// Moving from 0.4 to 0.2 brings the hero inside the radius.
		trap.transform.position = hero.transform.position + new Vector3(0.2f, 0f, -0.75f);
		Engine.Run(1f);
		Assert.True(hero.hitpoints < hitpoints);
	}
}
