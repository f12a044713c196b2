/*
 * Drives enemies through the engine's stepped game loop and checks what they do. Each test gets
 * the hero with Play.Hero, places enemies with the level's own DungeonCreator at grid cells, then
 * advances frames by stepping, running or tapping, and asserts on hitpoints, states, cells and
 * distances. Skill use is observed by subscribing to CombatBehaviour's OnUseSkill or
 * OnAfterUseSkill and collecting the skills into lists, and Logged captures console output so a
 * test can look for exceptions. RunUntil turns a game-time limit into a frame budget, assuming 30
 * steps per second.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// C4 C5 C6: enemies decide, attack with their skills, and the dragon's pattern; in level 1 of a first start, with the
// enemies placed by the game's own DungeonCreator.CreateEnemy (as a spawner does) and hurt through Character.TakeDamage.
[Collection("engine")]
public class EnemyTests
{
	/// <summary>
	/// Returns the spawned enemy's Character; every test that spawns calls Play.Hero first.
	/// </summary>
	static Character Spawn(string name, int col, int row)
	{
		// The creator is looked up by object name on every call, so it must exist in the running
		// scene.
		var creator = GameObject.Find("DungeonCreator_pre").GetComponent<DungeonCreator>();
		// The prefab path is built from the short name; for example, "battyA" loads
		// "Prefabs/Enemies/battyA__setA_001_rig_pre".
		var prefab = Resources.Load<GameObject>("Prefabs/Enemies/" + name + "__setA_001_rig_pre");
		return creator.CreateEnemy(prefab, Play.At(col, row)).GetComponent<Character>();
	}

	static void Hurt(Character ch, int amount)
	{
		ch.TakeDamage(new Damage(amount, DamageType.Physical));
	}

	/// <summary>
	/// Steps at most seconds * 30 frames, so 3f means up to 90 steps. It checks done before each
	/// step, so a condition that already holds costs no frame, and it evaluates done again at the
	/// end so the result reflects the final state.
	/// </summary>
	static bool RunUntil(System.Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 30 && !done(); i++)
			Engine.Step();
		return done();
	}

	// A tap once the toasts are gone (the welcome toast comes a moment after the hero lands).
	static void Tap(UsableObject obj, float seconds)
	{
		Play.NoPanels();
		Play.Tap(obj, seconds);
	}

	static void Tap(Cell cell, float seconds)
	{
		Play.NoPanels();
		Play.Tap(cell, seconds);
	}

	/// <summary>
	/// Distance in world units; the tests treat under 1.5 as standing next to the hero.
	/// </summary>
	static float Distance(Component a, Component b)
	{
		return (a.transform.position - b.transform.position).magnitude;
	}

	// The hero leaves his room (16,4 to 20,10) through the door at 15,10 into the tunnel; the room hides behind him.
	static void LeaveTheRoom()
	{
		Tap(Play.All<DoorBehaviour>().First(d => Play.CellOf(d) == Play.At(15, 10)).GetComponent<UsableObject>(), 4f);
		// Walking on to 13,10 takes the hero past the door into the tunnel.
		Tap(Play.At(13, 10), 3f);
	}

	// From the tunnel the hero opens the door at 14,10 and stands in it: the room shows, but he is not in it.
	static void LookIntoTheRoom()
	{
		Tap(Play.All<DoorBehaviour>().First(d => Play.CellOf(d) == Play.At(14, 10)).GetComponent<UsableObject>(), 1f);
	}

	[Fact]
	public void C4_ASleepingEnemyWakesWhenTheHeroComesFollowsAndBitesHim()
	{
		var hero = Play.Hero();
		LeaveTheRoom();
		var snail = Spawn("tursnailA", 19, 8);
		LookIntoTheRoom();
		// The snail was spawned while its room was hidden, so it must show once the hero looks in.
		Assert.True(snail.gameObject.activeInHierarchy);
		Assert.True(snail.Is(Character.State.Sleeping));
		int hp = hero.hitpoints;

		// Zero seconds here, so the frames for waking and biting come from the RunUntil calls
		// below.
		Tap(Play.At(16, 9), 0f);

		Assert.True(RunUntil(() => !snail.Is(Character.State.Sleeping), 3f));
		Assert.True(RunUntil(() => hero.hitpoints < hp, 10f));
		Assert.True(Distance(snail, hero) < 1.5f);
	}

	[Fact]
	public void C5_AnEnemyUsesItsSpecialSkill()
	{
		var hero = Play.Hero();
		// godMode keeps the hero alive for the whole run, yet the last assertion still expects his
		// hitpoints to fall.
		hero.godMode = true;
		var mushy = Spawn("mushyE", 17, 8);
		int hp = hero.hitpoints;
		var used = new List<Skill>();
		// Records each skill after it has been used; the first one recorded must be the area
		// attack.
		mushy.GetComponent<CombatBehaviour>().OnAfterUseSkill += used.Add;

		Assert.True(RunUntil(() => used.Count > 0, 6f));

		Assert.IsType<AreaAttack>(used[0]);
		Assert.True(hero.hitpoints < hp);
	}

	// The boss room as BossRoomBehaviour sets it up: the dragon in its centre, pillars, the exit the code opens on its death.
	static Character Dragon(Character hero, List<string> pattern)
	{
		var room = new GameObject("boss room");
		// The room stays inactive until its elevatorPrefab is set, because Unity only runs a
		// component's Awake and OnEnable once its object is activated.
		room.SetActive(false);
		room.transform.position = Play.At(18, 9).ToWorld();
		room.AddComponent<BossRoomBehaviour>().elevatorPrefab = Resources.Load<GameObject>("Prefabs/Special/exitA_pre");
		room.SetActive(true);
		// Two pillars at 16,5 and 20,5, parented to the room of their cell.
		foreach (var cell in new[] { Play.At(16, 5), Play.At(20, 5) })
			Object.Instantiate(Resources.Load<GameObject>("Prefabs/Special/dragon_pillarA_pre"), cell.ToWorld(), Quaternion.identity).transform.parent = cell.room.gameObject.transform;
		var dragon = Spawn("dragonA", 18, 9);
		var animator = dragon.GetComponent<Animator>();
		// Records each skill's type name. Only the first entry gets the "roar " prefix, and only
		// if the animator's OpenTrigger bool is set at that moment.
		dragon.GetComponent<CombatBehaviour>().OnUseSkill += s => pattern.Add((pattern.Count == 0 && animator.GetBool("OpenTrigger") ? "roar " : "") + s.GetType().Name);
		return dragon;
	}

	[Fact]
	public void C6_TheDragonRoarsBitesBreathesFireChargesAndItsDeathOpensTheWayOut()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		Tap(Play.At(18, 8), 1f);
		var pattern = new List<string>();
		var dragon = Dragon(hero, pattern);

		// Allows up to 90 seconds for all three attacks to appear at least once.
		Assert.True(RunUntil(() => pattern.Contains("DragonBiteAttack") && pattern.Contains("DragonFireAttack") && pattern.Contains("DragonChargeAttack"), 90f));
		Assert.StartsWith("roar ", pattern[0]);
		// Passes if fewer than two pillars remain, any pillar is destroyed, or the hero lost
		// hitpoints.
		Assert.True(Play.All<DragonPillarBehaviour>().Count() < 2 || Play.All<DragonPillarBehaviour>().Any(p => p.Destroyed) || hero.hitpoints < hero.hitpointsMax);

		// 1000 points of damage, far more than needed, so the dragon dies at once.
		Hurt(dragon, 1000);

		Assert.True(RunUntil(() => !dragon.gameObject.activeInHierarchy, 3f));
		Assert.True(RunUntil(() => Play.All<DungeonExitBehaviour>().Any(), 5f));
		Assert.True(hero.GetComponent<CharacterBehaviour>().Champion);
	}

	[Fact]
	public void DragonOpensWithARoarAndNeverRepeatsAnAttack()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		Tap(Play.At(18, 8), 1f);
		var pattern = new List<string>();
		Dragon(hero, pattern);

		Engine.Run(60f);

		Assert.True(pattern.Count >= 6);
		Assert.StartsWith("roar ", pattern[0]);
		// Strips the prefix before comparing, since only pattern[0] can carry it. For example,
		// "roar DragonBiteAttack" followed by "DragonBiteAttack" fails.
		for (int i = 1; i < pattern.Count; i++)
			Assert.NotEqual(pattern[i - 1].Replace("roar ", ""), pattern[i]);
	}

	[Fact]
	public void SleepingEnemyIsImmuneFollowsAPebbleAndSleepsAgain()
	{
		var hero = Play.Hero();
		LeaveTheRoom();
		var worm = Spawn("wormyA", 19, 8);
		LookIntoTheRoom();
		Assert.True(worm.Is(Character.State.Sleeping));

		// A sleeping enemy takes no damage, so its hitpoints stay at the maximum.
		Hurt(worm, 3);
		Assert.Equal(worm.hitpointsMax, worm.hitpoints);

		// The worm walks to the pebble's cell and then falls asleep again.
		worm.PebbleUsed(Play.At(17, 7));
		Assert.True(RunUntil(() => Play.CellOf(worm) == Play.At(17, 7), 5f));
		Assert.True(RunUntil(() => worm.Is(Character.State.Sleeping), 3f));
		// The hero is still in the door at 14,10, so nothing in the test moved him.
		Assert.Equal(Play.At(14, 10), Play.CellOf(hero));
	}

	[Fact]
	public void WhileTheHeroIsAwayABirdPicksUpTheGoldOfItsRoom()
	{
		Play.Hero();
		LeaveTheRoom();
		var bird = Spawn("birdyA", 19, 8);
		LookIntoTheRoom();
		// Single fails if the bird's room holds no gold or more than one gold.
		var gold = Play.All<GoldBehaviour>().Single(g => Play.CellOf(g).room == Play.CellOf(bird).room);
		int before = Dungeon.active.Inventory.gold;

		Assert.True(RunUntil(() => !gold.gameObject.activeInHierarchy, 10f));
		Assert.Same(Play.CellOf(gold), Play.CellOf(bird));
		Assert.True(Dungeon.active.Inventory.gold > before);
	}

	[Fact]
	public void TheSporeMushroomStaysAndReleasesItsSporesOnlyAtAnAdjacentHero()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var mushy = Spawn("mushyB", 18, 7);
		// The hero is not adjacent for these five seconds, so the mushroom must not hurt him.
		Engine.Run(5f);
		Assert.Equal(hero.hitpointsMax, hero.hitpoints);

		// 17,7 is next to the mushroom at 18,7.
		Tap(Play.At(17, 7), 5f);

		Assert.Equal(Play.At(18, 7), Play.CellOf(mushy));
		Assert.True(hero.hitpoints < hero.hitpointsMax);
	}

	[Fact]
	public void FollowerKeepsToTheHeroAndAHitEnemyStepsAway()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		// A hit between two of its pecks (a running attack would stop the step).
		var bird = Spawn("birdyA", 18, 7);
		// Hurts the bird only while it is at full health, right after a peck ends, so the single
		// hit lands between two pecks.
		bird.GetComponent<CombatBehaviour>().OnAfterUseSkill += s => { if (bird.hitpoints == bird.hitpointsMax) Hurt(bird, 1); };
		Assert.True(RunUntil(() => bird.hitpoints < bird.hitpointsMax, 5f));
		// Within three seconds the hurt bird must step back to at least two units from the hero.
		Assert.True(RunUntil(() => Distance(bird, hero) >= 2f, 3f));

		var pest = Spawn("mosskiltoB", 19, 5);
		Tap(Play.At(20, 9), 3f);
		Assert.True(RunUntil(() => Distance(pest, hero) < 1.5f, 4f));
	}

	[Fact]
	public void SpawnerKeepsTwoSpawnlingsAndReplacesADeadOne()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		Spawn("spawnerA", 19, 8);
		// Queried afresh on each call, counting live characters named lickerA.
		System.Func<List<Character>> lickers = () => Play.All<Character>().Where(c => c.name == "lickerA" && !c.Is(Character.State.Dead)).ToList();

		// The spawner must reach two lickers, then stay at exactly two for ten more seconds.
		Assert.True(RunUntil(() => lickers().Count == 2, 15f));
		Engine.Run(10f);
		Assert.Equal(2, lickers().Count);

		Hurt(lickers()[0], 100);
		// One step lets the death register before counting.
		Engine.Step();
		Assert.Single(lickers());
		Assert.True(RunUntil(() => lickers().Count == 2, 10f));
	}

	[Fact]
	public void AnEnemyComesInRangeBeforeItBitesAndBitesOncePerCooldown()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var bat = Spawn("battyA", 19, 7);
		// Single also asserts the bat has exactly one skill.
		var bite = bat.GetComponent<CombatBehaviour>().skills.Single();
		int bites = 0;
		bat.GetComponent<CombatBehaviour>().OnUseSkill += s => {
			bites++;
			// Checked at every bite, not only at the end.
			Assert.True(s.InRange(bat.transform.position, hero));
			Assert.True(Distance(bat, hero) < 1.5f);
		};

		Engine.Run(12f);

		// The cooldown is compared to three decimal places.
		Assert.Equal(1.2f, bite.cooldown, 3);
		// The upper bound is one more than the number of full cooldown-plus-duration cycles in 12
		// seconds; if the duration were 0.3, that gives 12 / 1.5 + 1 = 9.
		Assert.InRange(bites, 4, (int)(12f / (bite.cooldown + bite.duration)) + 1);
	}

	[Fact]
	public void ABuggerflyShieldsAnAlly()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var bat = Spawn("battyA", 19, 5);
		Spawn("buggerflyB", 19, 9);

		Assert.True(RunUntil(() => bat.transform.Find("shield(Clone)") != null, 6f));
		// The test expects the shield to absorb exactly two hits and the third to hurt.
		Hurt(bat, 2);
		Hurt(bat, 2);
		Assert.Equal(bat.hitpointsMax, bat.hitpoints);
		Hurt(bat, 2);
		Assert.True(bat.hitpoints < bat.hitpointsMax);
	}

	// The ally dies in the frame its shield is given: no shield flies to the dead bat and stays behind it.
	[Fact]
	public void NoShieldIsLeftBehindForAnAllyThatDied()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var bat = Spawn("battyA", 19, 5);
		Spawn("buggerflyB", 19, 9);
		// Waits for the shield modifier itself; activeModifiers is checked for null first.
		Assert.True(RunUntil(() => bat.activeModifiers != null && bat.activeModifiers.OfType<BuggerflyBShieldModifier>().Any(), 6f));

		Hurt(bat, 100);
		Engine.Run(2f);

		Assert.False(bat.gameObject.activeSelf);
		Assert.DoesNotContain(Play.All<Transform>(), t => t.name == "shield(Clone)");
	}

	// A timed effect at the end of the anticipation (its delay equals it) still lets the attack's animation play.
	[Theory]
	[InlineData("panderpA")]
	[InlineData("crabbyA")]
	public void AnAnticipatingEnemyPlaysItsAttackWhenAnEffectEndsTheAnticipation(string name)
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var enemy = Spawn(name, 17, 7);
		var combat = enemy.GetComponent<CombatBehaviour>();
		// Picks the one skill with an anticipation phase, of either type.
		var skill = combat.skills.Single(s => s is SingleTargetAnticipationAttack || s is CrabbyAAttack);
		var swipe = skill as SingleTargetAnticipationAttack;
		float anticipation = swipe != null ? swipe.anticipationDuration : ((CrabbyAAttack)skill).anticipationDuration;
		// Replaces the skill's effects with one timed effect whose delay equals the anticipation,
		// so it fires exactly when the anticipation ends.
		skill.effects = new List<SkillsEffect> { new SkillsEffect { condition = EffectCondition.Time, delay = anticipation, effect = Resources.Load<GameObject>("Prefabs/Effects/hitA") } };
		var used = new List<Skill>();
		combat.OnAfterUseSkill += used.Add;

		Assert.True(RunUntil(() => used.Count > 0, 6f));

		// The animator bool named by the skill's trigger must be set.
		Assert.True(enemy.GetComponent<Animator>().GetBool(skill.animationTrigger.ToString()));
	}

	// The hero stands in the door, out of the forg's room: its spit there is no blast at a cell it never marked.
	[Fact]
	public void TheForgSpitsNotAtAHeroOutsideItsRoom()
	{
		var hero = Play.Hero();
		LeaveTheRoom();
		var forg = Spawn("forgD", 16, 9);
		LookIntoTheRoom();
		var combat = forg.GetComponent<CombatBehaviour>();
		int hp = hero.hitpoints;

		string log = Logged(() => {
			// UseSkill must accept the hero as a target even though he stands outside the room.
			Assert.True(combat.UseSkill(combat.skills.Single(), hero.gameObject));
			Engine.Run(3f);
		});

		// The captured console text must not contain "Exception".
		Assert.DoesNotContain("Exception", log);
		Assert.Equal(hp, hero.hitpoints);
	}

	// A hotdog's flame breath set to outlast its skill: the skill's end releases the flame's helper, and the breath stops there.
	[Fact]
	public void AFlameBreathOutlastingTheHotdogsSkillEndsWithIt()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		var combat = Spawn("hotdogA", 18, 9).GetComponent<CombatBehaviour>();
		var flame = (HotdogAAttack)combat.skills.Single();
		// Makes the breath last one second longer than the skill itself.
		flame.attackDuration = flame.duration + 1f;

		string log = Logged(() => {
			Assert.True(RunUntil(() => combat.IsUsingSkill(), 6f));
			Assert.True(RunUntil(() => !combat.IsUsingSkill(), 3f));
			Engine.Run(1f);
		});

		Assert.DoesNotContain("Exception", log);
	}

	/// <summary>
	/// Swaps Console.Out for a buffer and restores it in finally, so a failing assertion inside run
	/// cannot leave later tests writing into the buffer.
	/// </summary>
	static string Logged(System.Action run)
	{
		var log = new System.IO.StringWriter();
		var old = System.Console.Out;
		System.Console.SetOut(log);
		try {
			run();
		} finally {
			System.Console.SetOut(old);
		}
		return log.ToString();
	}

	// The camp's training dummy takes a sword's hits and does not wear the sword.
	[Fact]
	public void TheCampsDummyTakesSwordHitsWithoutWearingTheSword()
	{
		Play.Hero();
		Camp.NewHero();
		GameObject go;
		Dungeon.active.CreateItem("swordA__setA_001_geo_pre", out go);
		Assert.True(Dungeon.active.Inventory.AddToInventory(go.GetComponent<InteractiveObject>()));
		// Presses the inventory slot's content by its object name.
		Commands.Run("press ConsubarSlotContent(Clone)");
		var sword = go.GetComponent<EquipBehaviour>();
		// Recorded before the hits so that wear on the sword would show.
		int durability = sword.durability;
		var dummy = Play.All<DummyAI>().Single().GetComponent<Character>();
		Tap(Play.At(6, 5), 3f);

		// Two taps on the dummy give two attacks.
		Tap(dummy.GetComponent<UsableObject>(), 2f);
		Tap(dummy.GetComponent<UsableObject>(), 2f);

		Assert.True(dummy.hitpoints < dummy.hitpointsMax);
		Assert.Equal(durability, sword.durability);
	}

	// ShopKeeperAI on a shopkeeper with the components the camp's moving shopkeeper carries (its prefab is the camp's).
	[Fact]
	public void TheShopkeeperWandersTheCampAwayFromTheExitAndTheHero()
	{
		Play.Hero();
		GameState.NextDungeon(0);
		// Waits up to 60 seconds for the camp to load with its exit present and no panel open.
		Assert.True(RunUntil(() => Play.All<CampExitBehaviour>().Any() && !UIManager.HasOpenPanels, 60f));
		var exit = Play.CellOf(Play.All<CampExitBehaviour>().Single());
		var keeper = new GameObject("shopkeeper");
		// The object stays inactive until all its components are added, so they start together.
		keeper.SetActive(false);
		keeper.transform.position = Play.At(4, 5).ToWorld();
		keeper.AddComponent<Character>().side = Character.Side.None;
		keeper.AddComponent<CharacterMovement2>();
		keeper.AddComponent<AutomaticBehaviour>();
		keeper.AddComponent<ShopKeeperAI>();
		keeper.AddComponent<ShopKeeperBehaviour>();
		keeper.SetActive(true);
		var stops = new HashSet<Cell>();
		// Runs 1800 steps, which is 60 seconds at 30 per second, and records each cell where the
		// shopkeeper stands still.
		for (int i = 0; i < 60 * 30; i++) {
			Engine.Step();
			if (!keeper.GetComponent<CharacterMovement2>().IsMoving) stops.Add(Play.CellOf(keeper.transform));
		}
		var heroCell = Play.CellOf(Dungeon.active.Character);

		Assert.True(stops.Count >= 3);
		// No stop may lie within one cell of the exit, counting diagonals.
		Assert.DoesNotContain(stops, c => System.Math.Abs(c.Col - exit.Col) <= 1 && System.Math.Abs(c.Row - exit.Row) <= 1);
		// The hero's cell is read after the loop, so stops are compared to where he ended up.
		Assert.DoesNotContain(stops, c => System.Math.Abs(c.Col - heroCell.Col) <= 1 && System.Math.Abs(c.Row - heroCell.Row) <= 1);
	}
}
