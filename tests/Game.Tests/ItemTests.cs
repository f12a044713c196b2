using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// C7-C11: modifiers, runes, consumables and thrown items, equipment and the consumable bar, traps, in level 1 as the
// start program joins it. Items come as loot does (Dungeon.CreateItem) and go to the bar through their pickup.
[Collection("engine")]
public class ItemTests
{
	/// <summary>
	/// The suffix the item names carry: Drop builds the loot name as item + S, and Slot matches the
	/// icon sprite named "icon_" + item + S.
	/// </summary>
	const string S = "__setA_001_geo_pre";
	/// <summary>
	/// Set by each test before anything else; At and Pick read it.
	/// </summary>
	Character hero;

	// The hero in level 1, once he has landed and the welcome toast is gone. The level's first gear, which lies at random
	// cells of his room where its indicator could catch a tap meant for a cell or an object beside it, is taken away.
	static Character Hero()
	{
		var hero = Play.Hero();
		// Waits until a panel (the welcome toast) opens, so NoPanels below waits for it to close
		// instead of returning before it appears.
		for (int i = 0; i < 300 && !UIManager.HasOpenPanels; i++)
			Engine.Step();
		Play.NoPanels();
		var gear = Play.Find<DungeonCreator>().firstLevelEquipments;
		// ToList takes the matches first, because the query reads the scene that the removal
		// changes.
		foreach (var io in Play.All<InteractiveObject>().Where(o => gear.Contains(o.name)).ToList()) {
			io.RemoveFromWorld();
			Object.Destroy(io.gameObject);
		}
		// Destroy takes effect at the end of the frame, so one step clears the gear before the
		// test taps anything.
		Engine.Step();
		return hero;
	}

	/// <summary>
	/// A cell offset from the hero's cell: east adds to the column, north to the row. For example,
	/// At(3, 2) is three columns and two rows away.
	/// </summary>
	Cell At(int east, int north)
	{
		var c = Play.CellOf(hero);
		return Dungeon.active.grid.GetCell(c.Row + north, c.Col + east);
	}

	static InteractiveObject Drop(string item, Cell cell)
	{
		GameObject go;
		Dungeon.active.CreateItem(item + S, out go);
		go.transform.position = cell.ToWorld();
		var io = go.GetComponent<InteractiveObject>();
		io.AddToWorld(cell.ToWorld(), true);
		Engine.Step();
		return io;
	}

	// Picks the item up where the hero stands, as stepping on it does.
	InteractiveObject Pick(string item)
	{
		// Dropped on his own cell and used with the hero. The second of run lets the item reach
		// the bar.
		var io = Drop(item, Play.CellOf(hero));
		io.Use(hero.gameObject);
		Engine.Run(1f);
		return io;
	}

	/// <summary>
	/// Null when no slot shows the item. The tests use this to see that an item was used up, thrown
	/// or dropped.
	/// </summary>
	static ConsubarSlotUI Slot(string item)
	{
		return Play.All<ConsubarSlotUI>().FirstOrDefault(s => s.GetComponentsInChildren<Image>().Any(i => i.gameObject.name == "Item" && i.sprite != null && i.sprite.name == "icon_" + item + S));
	}

	// A tap on the bar slot that shows the item.
	static void Press(string item)
	{
		// The "#n" selector counts from 1. A missing slot gives IndexOf -1, so n is 0 and the
		// assert names the item.
		int n = Play.All<ConsubarSlotUI>().ToList().IndexOf(Slot(item)) + 1;
		Assert.True(n > 0, item + " is not in the bar");
		Commands.Run("press ConsubarSlotContent(Clone)#" + n);
	}

	static Character Enemy(Cell cell)
	{
		var go = Play.Find<DungeonCreator>().CreateEnemy(Resources.Load<GameObject>("Prefabs/Enemies/battyA__setA_001_rig_pre"), cell);
		Engine.Step();
		return go.GetComponent<Character>();
	}

	// A trap put into the world as a placed trap is (ProxyTrapBehaviour).
	static GameObject Trap(string name, Cell cell)
	{
		GameObject go;
		Dungeon.active.CreateTrap(Resources.Load<GameObject>("Prefabs/Traps/" + name), out go);
		// The trap is activated only after it has its cell and is in the world, so what runs on
		// activation finds it in place.
		go.SetActive(false);
		go.transform.position = cell.ToWorld();
		go.GetComponent<InteractiveObject>().AddToWorld(cell.ToWorld(), true);
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Entry 0 is read after the first whole second, entry 6 after the seventh.
	/// </summary>
	List<int> HitPointsEverySecond(int seconds)
	{
		var hps = new List<int>();
		for (int i = 0; i < seconds; i++) {
			Engine.Run(1f);
			hps.Add(hero.hitpoints);
		}
		return hps;
	}

	[Fact]
	public void C7_PoisonFromTheMysticPotionTicksUntilItEnds()
	{
		hero = Hero();
		Pick("consu_bottleF");
		int hp = hero.hitpoints;

		Press("consu_bottleF");
		// Seeded right before the tap that drinks the potion, so the draw starts from this seed.
		Random.InitState(8); // the potion's draw: negative, poison
		Play.Tap(Play.CellOf(hero), 0.1f);

		Assert.IsType<PoisonModifier>(Assert.Single(hero.activeModifiers));
		Assert.True(hero.Is(Character.State.Poisoned));
		var hps = HitPointsEverySecond(7);
		Assert.True(hps[0] < hp && hps[1] < hps[0] && hps[2] < hps[1]);
		// The poison takes 10 in all and is over by the sixth second: the last two readings are
		// equal.
		Assert.Equal(hp - 10, hps[6]);
		Assert.Equal(hps[5], hps[6]);
		Assert.Empty(hero.activeModifiers);
		Assert.Equal(Character.State.Alive, hero.state);
	}

	[Fact]
	public void C8_IceBoltRuneCastAtAnEnemyHurtsItForMana()
	{
		hero = Hero();
		var enemy = Enemy(At(3, 2));
		Pick("rune_spellIceBoltA");
		int mana = hero.mana;

		Press("rune_spellIceBoltA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 1f);

		// An ice bolt costs 4 mana.
		Assert.Equal(mana - 4, hero.mana);
		Assert.True(enemy.hitpoints < enemy.hitpointsMax);
	}

	[Fact]
	public void C9_PotionPickedUpIsDrunkAndDynamiteThrownAtAnEnemy()
	{
		hero = Hero();
		// Hurt by 15 first, so the potion's 10 points of healing have room below the maximum.
		hero.TakeDamage(new Damage(15, DamageType.Pure));
		int hp = hero.hitpoints;
		var potion = Drop("consu_bottleA", At(1, 0));

		// A tap on a potion beside the hero walks there and picks it up.
		Play.Tap(potion);
		Assert.True(Dungeon.active.Inventory.Contains(potion));
		Press("consu_bottleA");
		Play.Tap(Play.CellOf(hero), 1f);
		Assert.Equal(hp + 10, hero.hitpoints);
		Assert.Null(Slot("consu_bottleA"));

		var enemy = Enemy(At(3, 2));
		Pick("consu_dynamiteA");
		Press("consu_dynamiteA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 2f);
		Assert.True(enemy.hitpoints < enemy.hitpointsMax);
		Assert.Null(Slot("consu_dynamiteA"));
	}

	[Fact]
	public void C10_FoundSwordAndArmorAreEquippedAndTheWornSwordRepaired()
	{
		hero = Hero();
		var loadout = hero.GetComponent<CharacterLoadout>();
		Pick("swordA");
		Pick("armorA");
		Pick("wrenchA");
		int min, max;
		hero.GetDamage(out min, out max);
		int armor = hero.GetAttributes().armor;

		Press("swordA");
		Press("armorA");

		var sword = loadout.GetEquipment(EquipmentType.Weapon);
		Assert.Equal("swordA" + S, sword.name);
		Assert.Equal(armor + 1, hero.GetAttributes().armor);
		int min2, max2;
		hero.GetDamage(out min2, out max2);
		Assert.True(max2 > max);

		int durability = sword.durability;
		// A found sword starts at 3 to 14 of its 30 durability, so the wrench's +5 stays below the
		// maximum, e.g. 14 becomes 19.
		Assert.InRange(durability, 3, 14);
		// The wrench is pressed first and then the gear it applies to. In the other order the
		// sword would be pressed on its own.
		Press("wrenchA");
		Press("swordA");
		Assert.Equal(durability + 5, sword.durability);
		Assert.Null(Slot("wrenchA"));
		Assert.Same(sword, loadout.GetEquipment(EquipmentType.Weapon));
	}

	[Fact]
	public void C11_TheHeroStepsOnAPlacedBearTrapAndOnSpikes()
	{
		hero = Hero();
		Pick("bearTrapA");
		Press("bearTrapA");
		Play.Tap(At(2, 0), 0.5f);
		var trap = Play.All<BearTrapBehaviour>().Single();
		Assert.Same(At(2, 0), Play.CellOf(trap));
		int hp = hero.hitpoints;

		Play.Tap(At(3, 0), 0f);
		for (int i = 0; i < 120 && !hero.Is(Character.State.Stunned); i++)
			Engine.Step();
		Assert.IsType<StunModifier>(Assert.Single(hero.activeModifiers));
		Assert.True(hero.hitpoints < hp);
		Engine.Run(3f);
		Assert.Empty(hero.activeModifiers);

		hp = hero.hitpoints;
		Trap("spikeTrapA__trap", At(0, -1));
		Play.Tap(At(0, -2));
		Assert.True(hero.hitpoints < hp);
	}

	// Rules: a modifier's stacking and end.
	[Fact]
	public void ModifiersDoNotStackAndEndWithTheirEffects()
	{
		hero = Hero();
		float speed = hero.GetSpeed();
		int crit = hero.GetAttributes().criticalChance;
		Pick("consu_bottleD");
		Pick("consu_bottleG");

		Press("consu_bottleD");
		Play.Tap(Play.CellOf(hero), 0.5f);
		Assert.True(hero.Is(Character.State.Haste));
		Assert.True(hero.GetSpeed() > speed);
		hero.RemoveState(Character.State.Uber); // a state change that leaves the haste alone (as an exit makes) keeps it
		Assert.True(hero.Is(Character.State.Haste));

		Press("consu_bottleG");
		Play.Tap(Play.CellOf(hero), 0.5f);
		// While the haste runs, bottle G is not drunk: haste stays the only modifier and G is
		// still in the bar.
		Assert.IsType<HasteModifier>(Assert.Single(hero.activeModifiers));
		Assert.NotNull(Slot("consu_bottleG"));
		Play.NoPanels();
		Engine.Run(5f);
		Assert.Empty(hero.activeModifiers);
		Assert.Equal(speed, hero.GetSpeed());
		Assert.Equal(Character.State.Alive, hero.state);

		Press("consu_bottleG");
		Play.Tap(Play.CellOf(hero), 1f);
		// Bottle G: +100 critical chance and a scale of 1.5, gone after its 10.5 seconds.
		Assert.Equal(crit + 100, hero.GetAttributes().criticalChance);
		Assert.Equal(1.5f, hero.transform.localScale.x, 3);
		Engine.Run(10.5f);
		Assert.Equal(crit, hero.GetAttributes().criticalChance);
		Assert.Equal(1f, hero.transform.localScale.x, 3);

		// Poison holds only while the hero has no other state: a stun ends it early.
		hero.ApplyModifier(new PoisonModifier(1f, 2f, 5f));
		// The same poison applied again does not add a second modifier.
		hero.ApplyModifier(new PoisonModifier(1f, 2f, 5f));
		Assert.Single(hero.activeModifiers);
		Engine.Run(1.5f);
		// The stun comes 1.5 s into the 5 s poison. hp is read after it, so the equal reading 4 s
		// later shows no more poison damage.
		hero.ApplyModifier(new StunModifier(1f));
		int hp = hero.hitpoints;
		Assert.IsType<StunModifier>(Assert.Single(hero.activeModifiers));
		Engine.Run(4f);
		Assert.Equal(hp, hero.hitpoints);
		Assert.Equal(Character.State.Alive, hero.state);
	}

	// Rules: a rune costs its mana and waits for its cooldown; without the mana it is not cast.
	[Fact]
	public void RuneCastsNeedManaAndWaitForTheCooldown()
	{
		hero = Hero();
		var cell = At(3, 2);
		var enemy = Enemy(cell);
		// The rune's skill, whose cooldown and CanUse are read directly.
		var rune = Pick("rune_spellEarthBoltA").GetComponent<RuneBehaviour>().GetSkill();
		int mana = hero.mana;

		Press("rune_spellEarthBoltA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 0.5f);
		Assert.Equal(mana - 5, hero.mana);
		Assert.True(enemy.Is(Character.State.Stunned));
		// An earth bolt costs 5 mana and leaves more than 3 s of cooldown.
		Assert.True(rune.CooldownCounter > 3f);

		// A press during the cooldown spends nothing.
		Press("rune_spellEarthBoltA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 0.5f);
		Assert.Equal(mana - 5, hero.mana);

		Engine.Run(4f);
		Play.NoPanels();
		enemy = Enemy(cell);
		Press("rune_spellEarthBoltA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 0.5f);
		Assert.Equal(mana - 10, hero.mana);

		Engine.Run(5f);
		// CanUse with unlimited mana shows the cooldown is over, so the cast that follows can fail
		// only for lack of mana.
		Assert.True(rune.CanUse(int.MaxValue));
		Press("rune_spellEarthBoltA");
		Play.Tap(enemy.GetComponent<UsableObject>(), 0.5f);
		Assert.Equal(mana - 10, hero.mana);
	}

	// Rules: gear wears on hits (not on poison) and is gone at zero; the wrench repairs up to the maximum; an
	// elemental stone enchants only a weapon, and refreshing other gear keeps the weapon's element.
	[Fact]
	public void GearWearsOnHitsBreaksAtZeroAndStonesRepairOrEnchant()
	{
		hero = Hero();
		var loadout = hero.GetComponent<CharacterLoadout>();
		Pick("helmetA");
		Pick("swordA");
		Pick("wrenchA");
		Pick("stoneFireA");
		Press("helmetA");
		Press("swordA");
		var helmet = loadout.GetEquipment(EquipmentType.Helmet);
		var sword = loadout.GetEquipment(EquipmentType.Weapon);
		int durability = helmet.durability;

		hero.TakeDamage(new Damage(2f, DamageType.Physical));
		// A physical hit wears the helmet by one; poison damage wears nothing.
		hero.TakeDamage(new Damage(2f, DamageType.Poisoned));
		Assert.Equal(durability - 1, helmet.durability);

		Press("stoneFireA");
		// A stone on a helmet changes nothing and stays in the bar; only the sword takes it below.
		Press("helmetA");
		Assert.Equal(DamageType.Physical, helmet.elementalType);
		int min, max;
		hero.GetDamage(out min, out max);
		Press("stoneFireA");
		Press("swordA");
		Assert.Null(Slot("stoneFireA"));
		Assert.Equal(DamageType.Fire, sword.elementalType);
		Assert.Equal(DamageType.Fire, hero.damageType);
		// A refreshed helmet keeps the weapon's element and, having no mesh, no transform to put its effect on.
		loadout.equipmentEffects.Add(new CharacterLoadout.EquipmentEffect { equipmentType = EquipmentType.Helmet, elemetalType = helmet.elementalType, prefab = new GameObject("glow") });
		Assert.Null(loadout.GetEquipmentTransform(EquipmentType.Helmet));
		loadout.RefreshEquipment(helmet);
		Assert.Equal(DamageType.Fire, hero.damageType);
		int min2, max2;
		hero.GetDamage(out min2, out max2);
		// The fire enchant adds 2 to the maximum damage.
		Assert.Equal(max + 2, max2);

		// Two below the maximum, so the wrench's +5 has to stop at the maximum.
		sword.durability = sword.max_durability - 2;
		Press("wrenchA");
		Press("swordA");
		Assert.Equal(sword.max_durability, sword.durability);

		int armor = hero.GetAttributes().armor;
		// Each physical hit wears one point, so this loop ends. At zero the helmet leaves the bar
		// and its armor point goes.
		while (helmet.durability > 0)
			hero.TakeDamage(new Damage(2f, DamageType.Physical));
		// One frame for the bar and the toast to follow.
		Engine.Step();
		Assert.Null(Slot("helmetA"));
		Assert.Equal(armor - 1, hero.GetAttributes().armor);
		Assert.Contains(Play.All<TMPro.TextMeshProUGUI>(), t => t.text == "Helmet destroyed!");
	}

	// Rules: an object is used with an item when any of its handlers uses it; item data made without arguments holds values.
	[Fact]
	public void UseWithItemCountsEveryHandlerAndItemDataHoldsValues()
	{
		var obj = new GameObject("target").AddComponent<UsableObject>();
		obj.OnUseWithItem += (o, i) => true;
		obj.OnUseWithItem += (o, i) => false;
		// A multicast delegate's own return would give only the last handler's false. UseWithItem
		// is true when any handler is.
		Assert.True(obj.UseWithItem(null));

		DataStore2.IItemData data = new LocalDataStore.LocalItemData();
		data.durability = 3;
		Assert.Equal(3, data.durability);
	}

	// Rules: the bar holds as many kinds as the backpack's capacity (a kind of consumable stacks), the rest is thrown
	// back; a long press shows the item's info; dragging an item out drops it to the ground.
	[Fact]
	public void TheBarHoldsWhatTheBackpackHoldsAndDropsWhatIsDraggedOut()
	{
		hero = Hero();
		var inventory = Dungeon.active.Inventory;
		// Capacity 4 with the starting backpack. The two bottles stack into one slot, so bottle,
		// dynamite, rune and sword fill it and the armor, the fifth kind, is thrown back.
		Assert.Equal(4, inventory.Capacity);
		Assert.NotNull(hero.GetComponent<CharacterLoadout>().GetEquipment(EquipmentType.Backpack));
		Pick("consu_bottleA");
		Pick("consu_bottleA");
		Pick("consu_dynamiteA");
		var rune = Pick("rune_spellHealA");
		var sword = Pick("swordA");
		var armor = Pick("armorA");
		Assert.Equal(4, inventory.Count);
		Assert.False(inventory.Contains(armor));
		// Time for the thrown armor to land.
		Engine.Run(2f);
		Assert.True(armor.InWorld);
		Assert.Equal("x2", Slot("consu_bottleA").GetComponentsInChildren<TMPro.TextMeshProUGUI>().Single(t => t.transform.parent.name == "Stack").text);

		int n = Play.All<ConsubarSlotUI>().ToList().IndexOf(Slot("swordA")) + 1;
		// Down, 1.5 s held, up: a long press opens the info.
		Commands.Run("down ConsubarSlotContent(Clone)#" + n);
		Engine.Run(1.5f);
		Commands.Run("up ConsubarSlotContent(Clone)#" + n);
		var texts = Play.Find<ItemInfoPopupUI>().GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();
		Assert.Contains("Wood Sword", texts);
		Assert.Contains(string.Format("{0}/30\n", sword.GetComponent<EquipBehaviour>().durability), texts);
		Assert.True(Commands.Click("CloseButton"));

		n = Play.All<ConsubarSlotUI>().ToList().IndexOf(Slot("rune_spellHealA")) + 1;
		Commands.Run("dragout ConsubarSlotContent(Clone)#" + n);
		Engine.Run(2f);
		Assert.False(inventory.Contains(rune));
		Assert.True(rune.InWorld);
		Assert.Equal(3, inventory.Count);
	}

	// Rules: spikes strike a trigger delay after someone steps on them and again only after they are reset; a bear trap
	// bites once; interval spikes spring on their own.
	[Fact]
	public void TrapsKeepTheirTiming()
	{
		hero = Hero();
		var bear = Trap("bearTrapA__trap", At(2, 1));
		var spikes = Trap("spikeTrapA__trap", At(4, -1)).GetComponent<SpikeTrapBehaviour>();
		var interval = Trap("spikeTrapA_interval__trap", At(0, -2));
		var across = At(3, 2);
		var back = At(1, 0);

		int hp = hero.hitpoints;
		// The walk to across passes the bear trap, which bites and is then inactive. The same walk
		// again costs nothing.
		Play.Tap(across);
		Assert.True(hero.hitpoints < hp);
		Assert.False(bear.activeSelf);
		hp = hero.hitpoints;
		Play.Tap(back);
		Play.Tap(across);
		Assert.Equal(hp, hero.hitpoints);

		Play.Tap(Play.CellOf(spikes), 0f);
		// Until the spikes spring, at most 90 frames. The hit comes between 0.2 and 0.3 s after
		// that, and on the hero still standing there again between 1.3 and 1.8 s.
		for (int i = 0; i < 90 && !spikes.Sprung; i++)
			Engine.Step();
		Engine.Run(0.2f);
		Assert.Equal(hp, hero.hitpoints);
		Engine.Run(0.1f);
		int hit = hero.hitpoints;
		Assert.True(hit < hp);
		Engine.Run(1f);
		Assert.Equal(hit, hero.hitpoints);
		Engine.Run(0.5f);
		Assert.True(hero.hitpoints < hit);

		Play.Tap(Play.CellOf(interval.transform), 0f);
		var drops = new List<float>();
		// Readings every 0.25 s for 9 s. Interval spikes about 4 s apart give at least two drops.
		for (float t = 0; t < 9f; t += 0.25f) {
			hp = hero.hitpoints;
			Engine.Run(0.25f);
			if (hero.hitpoints < hp) drops.Add(t);
		}
		Assert.True(drops.Count >= 2);
		// Skip(1) pairs drops[i + 1] with drops[i], so each value is the gap between two strikes.
		Assert.All(drops.Skip(1).Select((t, i) => t - drops[i]), gap => Assert.InRange(gap, 3.5f, 4.5f));
	}

	// Rules: deeper levels place the traps of Trap_cnf whose level range holds them (the others come with pre-made rooms).
	[Fact]
	public void DeeperLevelsPlaceTheTrapsOfTheirLevelRange()
	{
		Hero();
		var table = Configurations.FindRecord("Trap_cnf");
		var placed = new HashSet<string>();
		// Levels 2, 4, 6 and 8.
		for (int level = 2; level <= 8; level += 2) {
			GameState.NextDungeon(level);
			Engine.Step();
			Assert.True(Play.RunUntil("maze_03d"));
			// Until the new level has its hero, at most 900 frames.
			for (int i = 0; i < 900 && (Dungeon.active == null || Dungeon.active.Character == null); i++)
				Engine.Step();
			// Inactive traps count too; "(Clone)" is cut so the names match the records.
			var traps = Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<DataStore.Originator<DataStore2.ITrapData>>(true)).Select(t => ((Component)t).name.Replace("(Clone)", "")).ToList();
			// Every trap record whose prefab keeps its state as a trap (not a barricade) is built.
			var dd = DungeonState.ddata;
			var records = Enumerable.Range(0, dd.trapCount).Select(i => dd.trap(i).name).Where(n => Resources.Load<GameObject>("Prefabs/Traps/" + n).GetComponent<DataStore.Originator<DataStore2.ITrapData>>() != null);
			Assert.Equal(records.OrderBy(n => n), traps.OrderBy(n => n));
			// A trap with an empty range is not checked against the level.
			foreach (var name in traps.Where(n => table.Get<string>(n, "lvl_range") != "")) {
				// "6-16" gives [6, 16].
				var range = table.Get<string>(name, "lvl_range").Split('-').Select(int.Parse).ToArray();
				Assert.InRange(level, range[0], range[1]);
				placed.Add(name);
			}
		}
		Assert.Contains("bearTrapB__trap", placed); // a trap of a deeper range (6-16)
		Assert.Contains("barrel_exploA__trap", placed);
	}
}
