/*
 * Drives the game end to end. The static Camp helper starts a hero through Play, steps the engine
 * until a level or panel appears, finds usable objects by name prefix and grid cell, and reads the
 * progress record in DungeonState.ddata.resources. Every test first calls Camp.Hero, then taps
 * cells, objects or buttons, runs the engine, and asserts on Dungeon.active, the inventory and the
 * resources. All test classes share Dungeon.active, the UI panels and the saved data, and all sit
 * in the one "engine" collection. The restart tests carry Application.persistentDataPath across
 * Quit and Play.Start.
 */
using System.Linq;
using DataStore2;
using UnityEngine;
using Xunit;

// D7 exits, D8 death and game end, D9 the camp, S8 saving: through the program as the start program joins it.
static class Camp
{
	// Play.Hero, and also until the welcome toast that follows the hero's drop has come and gone.
	public static Character Hero()
	{
		var hero = Play.Hero();
		// Ends at the first step with a panel open, or after 150 steps when none opens; a hero
		// whose toast never shows does not fail here.
		for (int i = 0; i < 150 && !UIManager.HasOpenPanels; i++) Engine.Step();
		Play.NoPanels();
		return hero;
	}

	public static UsableObject At(string name, int col, int row)
	{
		// GetCell takes row then column, while At takes column then row: At("door", 15, 10) looks
		// in row 10, column 15.
		var cell = Dungeon.active.grid.GetCell(row, col);
		// Inactive objects are searched too. First throws when no object with that name prefix
		// stands in the cell, so a wrong coordinate fails the test here rather than later.
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<UsableObject>(true))
			.First(u => u.name.StartsWith(name) && Play.CellOf(u) == cell);
	}

	// Until the dungeon of that level stands with its hero, and a little more for his arrival.
	public static bool RunUntilLevel(int level)
	{
		// Waits up to 1800 steps until a dungeon with a player exists and the saved level matches;
		// the null checks come first so Player is never read from a missing dungeon.
		for (int i = 0; i < 1800 && (Dungeon.active == null || Dungeon.active.Player == null || DungeonState.ddata.level != level); i++)
			Engine.Step();
		Engine.Run(3f);
		// Player is not rechecked here; callers assert the result, which is false when the level
		// was not reached within the step limit.
		return Dungeon.active != null && DungeonState.ddata.level == level;
	}

	// Level 1 of the first start: from the hero's room through the tunnel into the room of the hole (4,7).
	public static void WalkToTheHoleRoom()
	{
		// Each tap starts from where the walk before it ended, so the order matters; the door at
		// column 15, the cell at row 10, column 12 and the doors at columns 10 and 9 all lie on
		// row 10.
		Play.Tap(At("door", 15, 10), 3f);
		Play.Tap(Dungeon.active.grid.GetCell(10, 12), 2f);
		Play.Tap(At("door", 10, 10), 2f);
		Play.Tap(At("door", 9, 10), 2f);
	}

	public static void Die()
	{
		// The death only shows as the engine steps on; callers step until the score popup appears.
		Dungeon.active.Character.TakeDamage(new Damage(1000, DamageType.Physical));
	}

	// A new hero in the camp, as the score popup's button leaves a dead hero's level; the welcome popup closed.
	// The shopkeeper walks at random and might stand before what a test taps: he leaves.
	public static Character NewHero()
	{
		Dungeon.active.ExitDungeon(false);
		// Fails the test unless level 0 stands within the step limit of RunUntilLevel.
		Assert.True(RunUntilLevel(0));
		for (int i = 0; i < 300 && !UIManager.HasOpenPanels; i++) Engine.Step();
		// The welcome popup is awaited for at most 300 steps and must have a CloseButton to click,
		// or the assert fails.
		Assert.True(Commands.Click("CloseButton"));
		// Deactivated shopkeepers no longer stand in the way of later taps; At still finds
		// inactive objects, because it searches with includeInactive.
		foreach (var keeper in Play.All<ShopKeeperBehaviour>()) keeper.gameObject.SetActive(false);
		return Dungeon.active.Character;
	}

	/// <summary>
	/// Reads DungeonState.ddata on every access, so after a new hero or a restart it gives the
	/// current record.
	/// </summary>
	public static IResourceData Resources { get { return DungeonState.ddata.resources; } }
}

[Collection("engine")]
public class ExitTests
{
	[Fact]
	public void TheHeroJumpsIntoLevelOnesHoleAndArrivesInLevelTwo()
	{
		// The name taken before the fall is compared after it, so the same hero must arrive in
		// level 2.
		string name = Camp.Hero().name;
		Camp.WalkToTheHoleRoom();

		Play.Tap(Camp.At("exitA_pre", 4, 7), 1f);

		Assert.True(Camp.RunUntilLevel(2));
		Assert.Equal(name, Dungeon.active.Character.name);
		Assert.Equal(2, Camp.Resources.gathered_level);
	}

	[Fact]
	public void TheCampElevatorGoesOnlyToOpenLevelsAndKeepsItsFeeLessTheShopDiscount()
	{
		Camp.Hero();
		// Level 4 is unlocked and the shop raised to upgrade 3 before NewHero, so both are in
		// place when the camp is entered.
		Camp.Resources.levelUnlocked = 4;
		Camp.Resources.addUpgrade(UpgradeType.Shop, 3);
		Camp.NewHero();
		Dungeon.active.Inventory.AddGold(null, 200);
		var elevator = Camp.At("exit_campA_pre", 7, 9);

		// The first tap opens the popup and CloseButton dismisses it without a choice; the hero
		// must then not stand on the elevator cell, and all 200 gold must stay.
		Play.Tap(elevator);
		Assert.True(Commands.Click("CloseButton"));
		Engine.Run(2f);
		Assert.NotSame(Play.CellOf(elevator), Play.CellOf(Dungeon.active.Player.transform));
		Assert.Equal(200, Dungeon.active.Inventory.gold);

		Play.Tap(elevator);
		var popup = Play.Find<ElevatorPopupUI>();
		Assert.Contains(popup.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "The elevator takes 90% of your gold.");
		// Level4 and Level7 differ in whether their InfoPopup is enabled; after clicks on both,
		// StartButton still leads to level 4.
		Assert.False(popup.transform.Find("Level4").GetComponent<InfoPopup>().enabled);
		Assert.True(popup.transform.Find("Level7").GetComponent<InfoPopup>().enabled);
		Assert.True(Commands.Click("Level4"));
		Assert.True(Commands.Click("Level7"));
		Assert.True(Commands.Click("StartButton"));

		Assert.True(Camp.RunUntilLevel(4));
		// The 200 gold less the 90% fee named in the popup: 200 - 180 = 20.
		Assert.Equal(20, Dungeon.active.Inventory.gold);
	}
}

[Collection("engine")]
public class DeathTests
{
	[Fact]
	public void TheDeadHerosScorePopupLeadsToANewHeroInTheCamp()
	{
		var hero = Camp.Hero();
		// The 30 gold and a gathered level of 4 are set before the death, for the score popup to
		// read.
		Dungeon.active.Inventory.AddGold(null, 30);
		Camp.Resources.gathered_level = 4;

		Camp.Die();
		// Waits up to 300 steps for the popup, then 6 more seconds before its texts are read.
		for (int i = 0; i < 300 && Play.Find<ScorePopupUI>() == null; i++) Engine.Step();
		Engine.Run(6f);
		var score = Play.Find<ScorePopupUI>();
		var texts = score.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
		// The first four texts, in child order, must be the hero's name, 1, 30 and 0; the 30 is
		// the gold added above.
		Assert.Equal(new[] { hero.name, "1", "30", "0" }, texts.Take(4));
		Assert.True(score.transform.Find("Unlocked").gameObject.activeSelf);

		Assert.True(Commands.Click("CloseButton"));
		Assert.True(Camp.RunUntilLevel(0));
		// A different name shows that a new hero came, not the dead one.
		Assert.NotEqual(hero.name, Dungeon.active.Character.name);
		Assert.NotNull(GameObject.Find("GUI/UI Layer/PopupPanel(Clone)/WelcomeHeroContent(Clone)"));
	}

	[Fact]
	public void ANewHeroKeepsGoldTailsUpgradesAndTheDeepestWaypointButNotTheBag()
	{
		Camp.Hero();
		var inventory = Dungeon.active.Inventory;
		inventory.AddGold(null, 50);
		inventory.AddGems(null, 3);
		GameObject sword;
		Dungeon.active.CreateItem("swordA__setA_001_geo_pre", out sword);
		// The sword must fit in the bag; otherwise the later count of 0 would prove nothing.
		Assert.True(inventory.AddToInventory(sword.GetComponent<InteractiveObject>()));
		Camp.Resources.addUpgrade(UpgradeType.Strength, 2);
		Camp.Resources.gathered_level = 5;

		var hero = Camp.NewHero();

		// Gold 50 and gems 3 carry over and the bag is empty. The gathered_level of 5 has become
		// levelUnlocked, the gathered counters restart at 0, and two Strength upgrades give a base
		// Strength of 3.
		Assert.Equal(50, Dungeon.active.Inventory.gold);
		Assert.Equal(3, Dungeon.active.Inventory.gems);
		Assert.Equal(0, Dungeon.active.Inventory.Count);
		Assert.Equal(5, Camp.Resources.levelUnlocked);
		Assert.Equal(0, Camp.Resources.gathered_level);
		Assert.Equal(0, Camp.Resources.gathered_gold);
		Assert.Equal(3, DungeonState.hdata.attributesBase[(int)Attribute.Strength]);
	}

	[Fact]
	public void TheElevatorThatTheBossRoomSummonsTakesTheChampionToTheGameEnd()
	{
		var hero = Camp.Hero();
		string name = hero.name;
		Camp.Resources.addUpgrade(UpgradeType.Shop, 3);
		hero.GetComponent<CharacterBehaviour>().Champion = true;
		// A bare object at row 8, column 18 gets a BossRoomBehaviour with the elevator prefab. The
		// 4-second run lets it act before the tap at column 18, row 8 looks for elevatorA_pre
		// there.
		var room = new GameObject("boss room");
		room.transform.position = Dungeon.active.grid.GetCell(8, 18).ToWorld();
		room.AddComponent<BossRoomBehaviour>().elevatorPrefab = Resources.Load<GameObject>("Prefabs/Special/elevatorA_pre");
		Engine.Run(4f);

		Play.Tap(Camp.At("elevatorA_pre", 18, 8), 1f);

		Assert.True(Camp.RunUntilLevel(0));
		// Three dialog popups follow in the camp, each closed by its Button after 2 seconds.
		for (int i = 0; i < 3; i++) {
			Engine.Run(2f);
			Assert.NotNull(Play.Find<CharacterDialogPopupUI>());
			Assert.True(Commands.Click("Button"));
		}
		Engine.Run(15f);
		Assert.NotNull(GameObject.Find("GUI/UI Layer/PopupPanel(Clone)/GameEndContent(Clone)"));
		Assert.True(Commands.Click("CloseButton"));
		// Waits up to 900 steps for a character with a different name; the null checks keep the
		// loop going while no dungeon or character stands.
		for (int i = 0; i < 900 && (Dungeon.active == null || Dungeon.active.Character == null || Dungeon.active.Character.name == name); i++)
			Engine.Step();
		Assert.NotEqual(name, Dungeon.active.Character.name);
		// The game end resets levelUnlocked to 0 but keeps the shop upgrade of 3.
		Assert.Equal(0, Camp.Resources.levelUnlocked);
		Assert.Equal(3, Camp.Resources.upgrade(UpgradeType.Shop));
	}
}

[Collection("engine")]
public class ShopTests
{
	static Character ShopOpen(int gold, int gems)
	{
		var hero = Camp.NewHero();
		Dungeon.active.Inventory.AddGold(null, gold);
		Dungeon.active.Inventory.AddGems(null, gems);
		// The hero walks to row 7, column 9, then taps the shop at column 10, row 8; a
		// ShopSliderUI must be open afterwards.
		Play.Tap(Dungeon.active.grid.GetCell(7, 9), 2f);
		Play.Tap(Camp.At("shoppyA_pre", 10, 8));
		Assert.NotNull(Play.Find<ShopSliderUI>());
		return hero;
	}

	static bool Interactable(string button)
	{
		// First throws when no button has that name; a test that expects a button to be gone
		// checks with DoesNotContain instead.
		return Play.All<UnityEngine.UI.Button>().First(b => b.name == button).interactable;
	}

	[Fact]
	public void TheHeroBuysAnItemUpgradesTheShopAndHimselfAndIsRefusedWhenGoldLacks()
	{
		Camp.Hero();
		var hero = ShopOpen(400, 3);
		var inventory = Dungeon.active.Inventory;
		int strength = hero.GetAttributes().strength;

		// From 400 gold, the first item costs 50 (350 left) and the shop upgrade 250 (100 left),
		// too little for a second upgrade; the Strength upgrade costs one gem (3 to 2).
		Assert.True(Commands.Click("Buy1"));
		Assert.Equal(350, inventory.gold);
		Assert.Equal(1, inventory.Count);
		Assert.False(Interactable("Buy1"));

		Assert.True(Commands.Click("ShopUpgradeTab"));
		Assert.True(Commands.Click("UpgradeButton"));
		Assert.Equal(100, inventory.gold);
		Assert.Equal(2, Camp.Resources.upgrade(UpgradeType.Shop));
		Assert.False(Commands.Click("UpgradeButton"));

		Assert.True(Commands.Click("HeroUpgradeTab"));
		Assert.True(Commands.Click("StrengthButton"));
		Assert.Equal(2, inventory.gems);
		Assert.Equal(strength + 1, hero.GetAttributes().strength);
	}

	[Fact]
	public void ConsumablesStockThreeAndTooDearItemsCannotBeBought()
	{
		Camp.Hero();
		ShopOpen(170, 0);
		Assert.True(Commands.Click("ConsumablesTab"));
		Assert.True(Commands.Click("Buy1"));	// the first consumable: two bear traps for 80
		Assert.True(Commands.Click("Buy1"));
		// 170 - 2 x 80 = 10, too little for a third.
		Assert.Equal(10, Dungeon.active.Inventory.gold);
		Assert.False(Interactable("Buy1"));
		Dungeon.active.Inventory.AddGold(null, 100);
		Assert.True(Commands.Click("Buy1"));
		Assert.False(Interactable("Buy1"));
		// 110 - 80 = 30; after the third buy the button stays off.
		Assert.Equal(30, Dungeon.active.Inventory.gold);
	}

	[Fact]
	public void TheTopShopLevelSellsTailsAndFullHeroUpgradesStop()
	{
		Camp.Hero();
		// Ten shop upgrades are set before ShopOpen, so the shop is at its top level and
		// UpgradeButton is off.
		Camp.Resources.addUpgrade(UpgradeType.Shop, 10);
		Camp.Resources.addUpgrade(UpgradeType.Backpack, 2);
		ShopOpen(100, 9);
		int capacity = Dungeon.active.Inventory.Capacity;

		Assert.True(Commands.Click("ShopUpgradeTab"));
		Assert.False(Interactable("UpgradeButton"));
		Assert.True(Commands.Click("TailButton"));
		// The tail costs 75 of the 100 gold and adds one gem (9 to 10); the backpack then costs 9
		// gems, leaving 1.
		Assert.Equal(25, Dungeon.active.Inventory.gold);
		Assert.Equal(10, Dungeon.active.Inventory.gems);
		Assert.False(Interactable("TailButton"));

		Assert.True(Commands.Click("HeroUpgradeTab"));
		Assert.True(Commands.Click("BackpackButton"));
		Assert.Equal(1, Dungeon.active.Inventory.gems);
		Assert.Equal(capacity + 1, Dungeon.active.Inventory.Capacity);
		// After this backpack upgrade its button is gone, so it is checked with DoesNotContain
		// rather than Interactable, which would throw.
		Assert.DoesNotContain(Play.All<UnityEngine.UI.Button>(), b => b.name == "BackpackButton");
		Assert.False(Interactable("SpeedButton"));
	}

	[Fact]
	public void TwoBackpackUpgradesGiveTheSameBarInTheCampAndAfterARestart()
	{
		Camp.Hero();
		// The save path is kept before Quit so that Play.Start can reopen the same saved game.
		string data = Application.persistentDataPath;
		ShopOpen(0, 10);
		Assert.True(Commands.Click("HeroUpgradeTab"));
		Assert.True(Commands.Click("BackpackButton"));
		Assert.True(Commands.Click("BackpackButton"));
		// Two backpack upgrades give 6 bar slots; the same count after the restart shows that the
		// upgrades were saved.
		Assert.Equal(6, Commands.BarSlots().Count());

		Application.Quit();
		Play.Start(data);

		Assert.True(Camp.RunUntilLevel(0));
		Assert.Equal(6, Commands.BarSlots().Count());
	}

	[Fact]
	public void AKilledMonstersTrophyGivesATailThenTellsOfTheMonster()
	{
		Camp.Hero();
		Camp.WalkToTheHoleRoom();
		// The enemy is picked by the room of the cell at row 10, column 5 and killed before
		// NewHero; its trophy is then looked for at column 4, row 10 in the camp.
		var room = Dungeon.active.grid.GetCell(10, 5).room;
		Play.All<EnemyBehaviour>().First(e => Play.CellOf(e).room == room).GetComponent<Character>().TakeDamage(new Damage(1000, DamageType.Physical));
		Camp.NewHero();
		var trophy = Camp.At("trophy_battyA_pre", 4, 10);

		// The first tap reclaims the enemy and drops a herotailA_pre gold object; the second tap
		// opens the MonsterPopupUI, whose texts are compared in child order.
		Play.Tap(trophy);
		Assert.True(Camp.Resources.isEnemyReclaimed("battyA__setA_001_rig_pre"));
		Assert.NotNull(Play.All<GoldBehaviour>().FirstOrDefault(g => g.name.StartsWith("herotailA_pre")));

		Play.Tap(trophy);
		var texts = Play.Find<MonsterPopupUI>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text);
		Assert.Equal(new[] { "Batty", "1-3", "6", "1-8", "A fast bat that flutters in and bites.", "5" }, texts);
	}
}

[Collection("engine")]
public class SaveTests
{
	[Fact]
	public void AStartAfterQuittingContinuesTheLevelWithWhatTheHeroDid()
	{
		var hero = Camp.Hero();
		string data = Application.persistentDataPath;
		// A vase and a gold pile are tapped; the gold must then be above 0.
		Play.Tap(Camp.At("vaseA_pre", 19, 5));
		Play.Tap(Camp.At("goldA__setA_001_geo_pre", 17, 4));
		int gold = Dungeon.active.Inventory.gold;
		var cell = Play.CellOf(hero);
		Assert.True(gold > 0);

		Application.Quit();
		Play.Start(data);

		Assert.True(Camp.RunUntilLevel(1));
		Assert.Equal(cell.Col, Play.CellOf(Dungeon.active.Player.transform).Col);
		Assert.Equal(cell.Row, Play.CellOf(Dungeon.active.Player.transform).Row);
		Assert.Equal(gold, Dungeon.active.Inventory.gold);
		// && binds tighter than ||, so any vaseA_pre anywhere fails the check, while a goldA
		// object fails it only at column 17, row 4.
		Assert.DoesNotContain(Play.All<UsableObject>(), u => u.name.StartsWith("vaseA_pre") || u.name.StartsWith("goldA") && Play.CellOf(u).Col == 17 && Play.CellOf(u).Row == 4);
	}
}
