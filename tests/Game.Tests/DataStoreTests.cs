/*
 * Tests the local save store that DB.Instance returns: creating a user and logging in, the first
 * kingdom, a full dungeon save read back by a second LocalDS, moving on to the next level, and a
 * new game or a reset. Each test begins with Fresh, which resets the engine and points
 * persistentDataPath at a new temporary folder, so no save from another test can be read. The
 * async methods take callbacks that set locals, and those locals are read right after the call, so
 * the tests rely on the callbacks having run before the call returns.
 */
using System.IO;
using DataStore;
using DataStore2;
using UnityEngine;
using Xunit;

public class DataStoreTests
{
	const string Dragon = "dragonA__setA_001_rig_pre";

	// The store the game uses (DB.Instance), logged out, on a new empty data folder.
	static LocalDS Fresh()
	{
		Engine.Reset();
		// Every call makes a new folder named with the "ds-" prefix.
		Application.persistentDataPath = Directory.CreateTempSubdirectory("ds-").FullName;
		var ds = (LocalDS)DB.Instance;
		// Logging out keeps any user from an earlier test out of the fresh store.
		ds.LogOut();
		return ds;
	}

	// S1's first start: a new user, its login and its kingdom.
	static LocalDS NewKingdom()
	{
		var ds = Fresh();
		// The calls come in this order: the user, its login, then the kingdom.
		ds.CreateUserAsync("user", "password");
		ds.LoginAsync("user", "password");
		ds.CreateKingdom(1234);
		return ds;
	}

	static IUserData User(LocalDS ds)
	{
		// Stays null unless the callback runs before GetUserAsync returns.
		IUserData user = null;
		ds.GetUserAsync(u => user = u);
		return user;
	}

	// The dungeon that the start hands to the game, with the user's resources (StartGameGUI.StartGame).
	static IDungeonData Head(IUserData user)
	{
		var dungeon = user.dungeon_head;
		dungeon.resources = user.resources;
		return dungeon;
	}

	static int Login(LocalDS ds)
	{
		int result = 0;
		// 1 means success, -1 failure, and 0 that neither callback ran.
		ds.LoginAsync("user", "password", () => result = 1, () => result = -1);
		return result;
	}

	// S1: the first start saves a kingdom with a new hero in level 1 that a later start reads; a missing or broken save fails the login.
	[Fact]
	public void FirstStartSavesAKingdomThatTheNextLoginReads()
	{
		var ds = Fresh();
		string path = Path.Combine(Application.persistentDataPath, "user.bin");
		// Before any user exists, the login must fail.
		Assert.Equal(-1, Login(ds));

		ds.CreateUserAsync("user", "password");
		Assert.Equal(1, Login(ds));
		bool created = false;
		ds.CreateKingdom(1234, () => created = true);
		Assert.True(created);
		// Creating the kingdom must leave a non-empty user.bin in the data folder.
		Assert.True(new FileInfo(path).Length > 0);

		ds.LogOut();
		Assert.Equal(1, Login(ds));
		var user = User(ds);
		Assert.Equal(1234, user.seed);
		Assert.Equal(1, user.heroCount);
		Assert.Equal(1, user.dungeon_head.level);
		Assert.Equal(1, user.dungeon_head.hero.level);
		Assert.Equal(-1, user.dungeon_head.hero.hitpoints);
		Assert.Equal(1, user.resources.upgrade(UpgradeType.Shop));

		// Overwriting the save with plain text must make the next login fail.
		File.WriteAllText(path, "not a save file");
		ds.LogOut();
		Assert.Equal(-1, Login(ds));
	}

	// S8: everything the dungeon holds is saved and read back by a later start.
	[Fact]
	public void SavedDungeonIsReadBackByTheNextStart()
	{
		var ds = NewKingdom();
		var dungeon = Head(User(ds));
		var resources = dungeon.resources;
		resources.gold = 321;
		resources.addUpgrade(UpgradeType.Backpack, 2);
		resources.addEnemyStats("battyA");
		var hero = dungeon.hero;
		hero.xp = 40;
		hero.attributesBase[(int)DataStore2.Attribute.Hitpoints] = 20;
		var room = ds.CreateRoom();
		room.explored = true;
		dungeon.addRoom(room);
		var door = ds.CreateDoor();
		door.locked = true;
		dungeon.addDoor(door);
		var chest = ds.CreateChest();
		chest.large = true;
		dungeon.addChest(chest);
		var gold = ds.CreateGold();
		gold.type = GoldType.Gems;
		dungeon.addGold(gold);
		var breakable = ds.CreateBreakable();
		breakable.broken = true;
		dungeon.addBreakable(breakable);
		var enemy = ds.CreateEnemy();
		enemy.name = "battyA";
		dungeon.addEnemy(enemy);
		var trap = ds.CreateTrap();
		trap.parameters = 5;
		dungeon.addTrap(trap);
		var instance = ds.CreateInstance();
		instance.value = 3;
		dungeon.addInstance(instance);
		var item = ds.CreateItem();
		item.x = 1.5f;
		dungeon.addItem(item);
		var carried = ds.CreateItem();
		carried.equippedBy = hero.id;
		dungeon.addInventory(carried);
		dungeon.addPurchase("shieldA__setA_001_geo_pre");
		dungeon.progress = Progress.Progress;
		bool saved = false;
		ds.UpdateDungeonAsync(dungeon, () => saved = true);
		Assert.True(saved);

		// A second LocalDS object reads from the same data folder, so the values below come back
		// through the save file.
		var later = new LocalDS();
		Assert.Equal(1, Login(later));
		var back = Head(User(later));
		Assert.Equal(Progress.Progress, back.progress);
		Assert.Equal(321, back.resources.gold);
		Assert.Equal(2, back.resources.upgrade(UpgradeType.Backpack));
		Assert.Equal(1, back.resources.getEnemyStats("battyA"));
		Assert.Equal(hero.id, back.hero.id);
		Assert.Equal(40, back.hero.xp);
		Assert.Equal(20, back.hero.attributesBase[(int)DataStore2.Attribute.Hitpoints]);
		Assert.True(back.room(0).explored);
		Assert.True(back.door(0).locked);
		Assert.True(back.chest(0).large);
		Assert.Equal(GoldType.Gems, back.gold(0).type);
		Assert.True(back.breakable(0).broken);
		Assert.Equal("battyA", back.enemy(0).name);
		Assert.Equal(5, back.trap(0).parameters);
		Assert.Equal(3, back.instance(0).value);
		Assert.Equal(1.5f, back.item(0).x);
		Assert.Equal(hero.id, back.inventory(0).equippedBy);
		Assert.Equal("shieldA__setA_001_geo_pre", back.purchase(0));
	}

	// D7: the next level carries the hero and his inventory, shares the resources and becomes the saved head.
	[Fact]
	public void NextDungeonCarriesTheHeroAndSharesTheResources()
	{
		var ds = NewKingdom();
		var user = User(ds);
		var dungeon = Head(user);
		dungeon.resources.gold = 99;
		var hero = dungeon.hero;
		hero.xp = 40;
		var kept = ds.CreateItem();
		kept.name = "kept";
		var used = ds.CreateItem();
		used.deleted = true;
		dungeon.addInventory(kept);
		dungeon.addInventory(used);

		IDungeonData next = null;
		ds.CreateNextDungeon(hero, dungeon, 2, d => next = d);

		Assert.Equal(2, next.level);
		// The next seed is seed * (1 + heroCount); with seed 1234 and one hero that gives 2468.
		Assert.Equal(user.seed * (1 + user.heroCount), next.seed);
		Assert.Equal(hero.id, next.hero.id);
		Assert.Equal(40, next.hero.xp);
		// The old dungeon must receive a hero with a different id and be set to Entering.
		Assert.NotEqual(hero.id, dungeon.hero.id);
		Assert.Equal(Progress.Entering, dungeon.progress);
		Assert.Equal("kept", next.inventory(0).name);
		// The deleted item is left behind, so only "kept" is carried over.
		Assert.Equal(1, next.inventoryCount);
		next.resources.gold = 5;
		// A change to gold through the new dungeon must appear in the old one, so the resources
		// are shared.
		Assert.Equal(5, dungeon.resources.gold);
		Assert.Equal(2, dungeon.resources.gathered_level);
		Assert.Equal(2, User(ds).dungeon_head.level);

		// An explicit seed of 777 replaces the computed one.
		ds.CreateNextDungeon(next.hero, next, 3, d => next = d, null, 777);
		Assert.Equal(777, next.seed);
	}

	// D8 and S4: a new game keeps what was earned and unlocks the deepest level reached; a reset takes it all but, if asked, the shop.
	[Fact]
	public void NewGameKeepsTheEarningsAndResetClearsThem()
	{
		var ds = NewKingdom();
		var user = User(ds);
		var resources = Head(user).resources;
		string firstHero = user.dungeon_head.hero.id;
		// Sets the same earnings again before each new game or reset.
		void Earn()
		{
			resources.gold = 50;
			resources.gathered_level = 3;
			resources.addUpgrade(UpgradeType.Shop, 3);
			resources.addUpgrade(UpgradeType.Strength, 2);
			resources.addEnemyStats("battyA");
			resources.addEnemyStats(Dragon);
		}

		Earn();
		IDungeonData game = null;
		ds.CreateGame(d => game = d);
		Assert.Equal(0, game.level);
		Assert.Equal(1, game.hero.level);
		Assert.NotEqual(firstHero, game.hero.id);
		Assert.Equal(2, User(ds).heroCount);
		Assert.Equal(50, resources.gold);
		Assert.Equal(2, resources.upgrade(UpgradeType.Strength));
		Assert.Equal(1, resources.getEnemyStats("battyA"));
		// A new game unlocks the gathered level, 3, and sets gathered_level back to 0.
		Assert.Equal(3, resources.levelUnlocked);
		Assert.Equal(0, resources.gathered_level);

		ds.ResetGame(d => game = d);
		Assert.Equal(0, game.level);
		Assert.Equal(1, game.hero.level);
		Assert.Equal(0, game.resources.gold);
		Assert.Equal(0, game.resources.levelUnlocked);
		// A plain reset brings the shop back to 1 and clears gold, unlocks, strength and enemy
		// stats.
		Assert.Equal(1, game.resources.upgrade(UpgradeType.Shop));
		Assert.Equal(0, game.resources.upgrade(UpgradeType.Strength));
		Assert.Equal(0, game.resources.getEnemyStats(Dragon));

		Earn();
		// Passing true keeps the shop at 3; battyA's stats are cleared while the dragon's stay at
		// 1.
		ds.ResetGame(d => game = d, null, true);
		Assert.Equal(3, game.resources.upgrade(UpgradeType.Shop));
		Assert.Equal(0, game.resources.getEnemyStats("battyA"));
		Assert.Equal(1, game.resources.getEnemyStats(Dragon));
	}
}
