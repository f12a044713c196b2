/*
 * Plays level 1 of a first start through taps and engine steps and checks combat: melee and wand
 * hits on the bat, hit labels and the health bar, the kill and its XP, each weapon's skills,
 * block, resistance, blindness, the rotating sweep, combat range and the XP curve. Most tests seed
 * Random, take the hero from Play.Hero and bring the bat close with IntoRoom3 or BatNextTo before
 * tapping it. Listeners from Hits or on OnUseSkill must be attached before the tap, because they
 * record only events raised afterwards. Labels reads the texts on screen at that moment, while
 * Shown keeps every label seen during the time it runs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using DataStore2;
using Xunit;

// C1 C2 C3 C12: the hero fights in level 1 of a first start (the hero at 16,7 in room 2, a bat in room 3 at 19,20).
[Collection("engine")]
public class CombatTests
{
	/// <summary>
	/// Chebyshev distance, so a diagonal neighbour counts as 1; for example (16,15) to (17,18)
	/// gives max(1,3) = 3.
	/// </summary>
	static int Distance(Cell a, Cell b)
	{
		return System.Math.Max(System.Math.Abs(a.Col - b.Col), System.Math.Abs(a.Row - b.Row));
	}

	static Character Bat()
	{
		// Single throws unless exactly one enemy stands in room 3, so this finds the bat only
		// while it is the only enemy there.
		return Play.All<Character>().Single(c => c.side == Character.Side.Enemies && Play.CellOf(c).room.id == 3);
	}

	static IEnumerable<string> Labels()
	{
		// Reads only the labels that exist now, so a label that has already gone is missed; use
		// Shown to collect labels over a span of time.
		return Play.All<TextMeshPro>().Select(t => t.text);
	}

	// Through room 2's door and the tunnel into room 3, where the bat wakes up.
	static Character IntoRoom3(Character hero)
	{
		// Each tap is one waypoint of the route, and they must come in this order.
		Play.Tap(Play.At(16, 11));
		Play.Tap(Play.At(16, 14));
		Play.Tap(Play.At(16, 15), 2f);
		Play.Tap(Play.At(17, 18), 0.2f);
		// Waits until the hero stands still on (17,18), capped at 300 steps; a walk that stalls
		// only ends the loop, and the callers' own distance asserts catch it.
		for (int i = 0; i < 300 && (Play.CellOf(hero) != Play.At(17, 18) || hero.GetComponent<CharacterMovement2>().IsMoving); i++)
			Engine.Step();
		return Bat();
	}

	// Into room 3, then until the bat has come next to the hero.
	static Character BatNextTo(Character hero)
	{
		var bat = IntoRoom3(hero);
		// Waits until the bat is adjacent and has stopped moving; if 300 steps pass first, the
		// assert below fails.
		for (int i = 0; i < 300 && (Distance(Play.CellOf(hero), Play.CellOf(bat)) > 1 || bat.GetComponent<CharacterMovement2>().IsMoving); i++)
			Engine.Step();
		Assert.Equal(1, Distance(Play.CellOf(hero), Play.CellOf(bat)));
		return bat;
	}

	static void Equip(Character hero, string weapon)
	{
		GameObject go;
		// CreateItem hands back the new object through the out parameter, and that object is
		// equipped at once.
		Dungeon.active.CreateItem(weapon, out go);
		hero.GetComponent<CharacterLoadout>().Equip(go);
	}

	// Lets the time pass and returns the text of every combat label shown meanwhile.
	static List<string> Shown(float seconds)
	{
		// The set holds label objects, so a label that lives for many steps counts once, and its
		// text is read only after the loop ends.
		var seen = new HashSet<TextMeshPro>();
		// Steps at 1/30 s; Shown(1.5f) runs about 45 steps.
		for (float t = 0f; t < seconds; t += 1f / 30f) {
			Engine.Step();
			seen.UnionWith(Play.All<TextMeshPro>());
		}
		return seen.Select(l => l.text).ToList();
	}

	static void Add(Character c, Attributes.Type type, int value)
	{
		// Each call adds its own effect with one modifier, so repeated calls on the same type
		// stack.
		var effect = new Effect();
		effect.Add(new AttributeModifier { type = type, value = value });
		c.AddEffect(effect);
	}

	static List<Damage> Hits(Character c)
	{
		var hits = new List<Damage>();
		// The subscription lasts for the rest of the test; the returned list fills in as damage
		// arrives.
		c.OnCharacterTakeDamage += hits.Add;
		return hits;
	}

	[Fact]
	public void C1_TapOnABatNextToTheHeroAttacksItWithTheWeaponSkill()
	{
		// A fixed seed makes the rolls and the bat's moves repeat from run to run.
		Random.InitState(1);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);
		var combat = hero.GetComponent<CombatBehaviour>();
		Skill used = null;
		combat.OnUseSkill += s => used = s;

		Play.Tap(bat.GetComponent<UsableObject>(), 1f);

		// With the starting weapon the tap must choose NormalMeleeAttack.
		Assert.IsType<NormalMeleeAttack>(used);
		Assert.True(bat.hitpoints < bat.hitpointsMax);
	}

	[Fact]
	public void C1_WithTheWandATapOnAnEnemyTwoCellsAwayHitsIt()
	{
		Random.InitState(1);
		var hero = Play.Hero();
		var wand = Play.All<EquipBehaviour>().Single(e => e.weaponType == WeaponType.Wand).GetComponent<UsableObject>();
		// Waits until the wand has an indicator and no panel is open, since a tap is not meant to
		// reach the wand before then.
		for (int i = 0; i < 300 && (Dungeon.active.GetIndicator(wand) == null || UIManager.HasOpenPanels); i++)
			Engine.Step();
		Play.Tap(wand);
		// Pressing the consumable bar slot after picking up the wand must leave the hero armed
		// with it, as the next assert checks.
		Commands.Run("press ConsubarSlotContent(Clone)");
		Assert.Equal(WeaponType.Wand, hero.weaponType);
		var bat = IntoRoom3(hero);
		var cell = Play.CellOf(hero);
		// With the wand the walk ends two cells from the bat, so the hit lands without the hero
		// moving (117) and costs 2 mana (118).
		Assert.Equal(2, Distance(cell, Play.CellOf(bat)));
		int mana = hero.mana;

		Play.Tap(bat.GetComponent<UsableObject>(), 1f);

		Assert.True(bat.hitpoints < bat.hitpointsMax);
		Assert.Same(cell, Play.CellOf(hero));
		Assert.Equal(mana - 2, hero.mana);
	}

	[Fact]
	public void C2_AHitShowsItsNumberAndShortensTheHealthBar()
	{
		Random.InitState(2);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);
		// The bat's bar is taken as the only health bar within 2 units of the bat.
		var bar = Play.All<HealthBar>().Single(b => (b.transform.position - bat.transform.position).magnitude < 2f);
		var hits = Hits(bat);

		Play.Tap(bat.GetComponent<UsableObject>(), 0.5f);

		Assert.Single(hits);
		Assert.Contains(hits[0].Total.ToString(), Labels());
		// The bar's x scale must equal healthPercent to 3 decimals.
		Assert.Equal(bat.healthPercent, bar.healthbarPivot.transform.localScale.x, 3);
		Assert.True(bat.healthPercent < 1f);
	}

	[Fact]
	public void C3_AKilledBatDiesDropsXpAndTheHeroGainsItOnTheHud()
	{
		Random.InitState(3);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);
		// Up to 10 taps, each followed by 2 s, until the bat is dead.
		for (int i = 0; i < 10 && !bat.Is(Character.State.Dead); i++)
			Play.Tap(bat.GetComponent<UsableObject>(), 2f);
		// The extra 4 s let the death finish so that the bat is deactivated.
		Engine.Run(4f);
		Assert.False(bat.gameObject.activeSelf);
		var xpFill = Play.Find<HealthStatsUI>().GetComponentsInChildren<UnityEngine.UI.Image>().Single(i => i.name == "XpFill");

		// The kill must leave exactly one XP orb; picking it up gives the 5 XP asserted below.
		Play.Tap(Play.All<XPBehaviour>().Single().GetComponent<UsableObject>());

		Assert.Equal(5, hero.xp);
		Assert.True(xpFill.fillAmount > 0f);
	}

	[Fact]
	public void C12_AHitRunsItsEffectsWhichThenGoAway()
	{
		Random.InitState(4);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);

		Play.Tap(bat.GetComponent<UsableObject>(), 0.4f);
		// Exactly one hit effect must exist 0.4 s after the tap, at the bat's x; one more second
		// later none may remain.
		var hit = Play.All<HitEffect>().Single();
		Assert.Equal(bat.transform.position.x, hit.transform.position.x, 3);
		Engine.Run(1f);

		Assert.Empty(Play.All<HitEffect>());
	}

	// The rules the jobs rest on.

	[Theory]
	[InlineData("swordA__setA_001_geo_pre", typeof(CriticalAttack), 1)]
	[InlineData("swordB__setA_001_geo_pre", typeof(DoubleStrikeAttack), 2)]
	public void CriticalAndDoubleStrikeHitForDoubleDamage(string weapon, System.Type skill, int hitCount)
	{
		Random.InitState(5);
		var hero = Play.Hero();
		Equip(hero, weapon);
		// A critical chance of 100 makes the weapon use its critical skill on every tap.
		Add(hero, Attributes.Type.CriticalChance, 100);
		var bat = BatNextTo(hero);
		// 100 hitpoints keep the bat alive through every hit, so each hit is recorded.
		bat.hitpoints = 100;
		Skill used = null;
		hero.GetComponent<CombatBehaviour>().OnUseSkill += s => used = s;
		var hits = Hits(bat);

		Play.Tap(bat.GetComponent<UsableObject>(), 0.65f);

		Assert.IsType(skill, used);
		Assert.Equal(hitCount, hits.Count);
		// Each hit must be critical, even and at least 2; for example a roll of 3 doubled gives 6.
		Assert.All(hits, h => Assert.True(h.IsCritical && h.Total % 2 == 0 && h.Total >= 2));
		Assert.Contains("CRITICAL!", Labels());
	}

	[Theory]
	[InlineData("swordC__setA_001_geo_pre", 0, typeof(ConeAttack))]
	[InlineData("swordD__setA_001_geo_pre", 100, typeof(RotatingAttack))]
	[InlineData("swordE__setA_001_geo_pre", 0, typeof(DrainLifeAttack))]
	[InlineData("swordF__setA_001_geo_pre", 0, typeof(DrainManaAttack))]
	[InlineData("swordF__setA_001_geo_pre", 100, typeof(AreaAttack))]
	public void EachWeaponSkillHitsTheBatNextToTheHero(string weapon, int chance, System.Type skill)
	{
		Random.InitState(6);
		var hero = Play.Hero();
		Equip(hero, weapon);
		// A chance of 0 gives the weapon's normal skill and 100 its critical one; swordF covers
		// both, DrainManaAttack and AreaAttack.
		Add(hero, Attributes.Type.CriticalChance, chance);
		var bat = BatNextTo(hero);
		bat.hitpoints = 100;
		Skill used = null;
		hero.GetComponent<CombatBehaviour>().OnUseSkill += s => used = s;
		var heals = new List<Damage>();
		hero.OnCharacterHeal += heals.Add;
		var hits = Hits(bat);

		// The tap runs no time itself; Shown then steps 1.5 s so that short-lived labels are
		// caught.
		Play.Tap(bat.GetComponent<UsableObject>(), 0f);
		var labels = Shown(1.5f);

		Assert.IsType(skill, used);
		Assert.NotEmpty(hits);
		Assert.True(bat.hitpoints < 100);
		// Only DrainLifeAttack heals the hero, once per hit; every heal must show a label starting
		// with "+".
		Assert.Equal(skill == typeof(DrainLifeAttack) ? hits.Count : 0, heals.Count);
		Assert.Equal(heals.Count, labels.Count(l => l.StartsWith("+")));
	}

	[Fact]
	public void BlockTakesTheBiteOnlyWithABlockChanceAndACriticalBlockedIsNoMiss()
	{
		Random.InitState(7);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);
		// A short tap starts the fight; the bat's first skill is then aimed from the bat so
		// BlockCheck can test it.
		Play.Tap(bat.GetComponent<UsableObject>(), 0.1f);
		var bite = bat.GetComponent<CombatBehaviour>().skills[0];
		bite.actor = bat.gameObject;
		int blocked = 0;
		// 300 checks without any block chance must block nothing.
		for (int i = 0; i < 300; i++) {
			var d = new Damage(2, DamageType.Physical);
			if (hero.BlockCheck(bite, ref d)) blocked++;
		}
		Assert.Equal(0, blocked);

		Add(hero, Attributes.Type.BlockChance, 100);
		Add(hero, Attributes.Type.BlockAmount, 1);
		int hp = hero.hitpoints;
		// With 100 block chance, 3 s of the bat's attacks must show BLOCKED and cost the hero no
		// hitpoints.
		Assert.Contains("BLOCKED", Shown(3f));
		Assert.Equal(hp, hero.hitpoints);

		var block = hero.GetComponent<CombatBehaviour>().skills.OfType<BlockSkill>().Single();
		// Waits up to 90 steps for the block skill's cooldown to end before the critical is
		// checked.
		for (int i = 0; i < 90 && block.CooldownCounter > 0f; i++)
			Engine.Step();
		var critical = new Damage(4, DamageType.Physical);
		critical.MakeCritical();
		Assert.True(hero.BlockCheck(bite, ref critical));
		// A blocked critical must not be marked as missed, and no MISS label may appear.
		Assert.False(critical.IsMissed);
		hero.TakeDamage(critical);
		Assert.Equal(hp, hero.hitpoints);
		Assert.DoesNotContain("MISS", Labels());
	}

	[Fact]
	public void ResistanceLowersItsDamageTypeAndAChampionIsImmune()
	{
		var hero = Play.Hero();
		Add(hero, Attributes.Type.FireResistance, 50);
		int hp = hero.hitpoints;

		hero.TakeDamage(new Damage(10, DamageType.Fire));
		// 50 fire resistance turns 10 fire damage into 5; physical damage then takes the full 10,
		// hence hp - 15.
		Assert.Equal(hp - 5, hero.hitpoints);
		Assert.Contains("RESISTED!", Labels());
		hero.TakeDamage(new Damage(10, DamageType.Physical));
		Assert.Equal(hp - 15, hero.hitpoints);

		hero.GetComponent<CharacterBehaviour>().Champion = true;
		// As a champion the hero takes none of this hit, so hitpoints stay at hp - 15.
		hero.TakeDamage(new Damage(10, DamageType.Physical));
		Assert.Equal(hp - 15, hero.hitpoints);
	}

	[Fact]
	public void ABlindedHeroMisses()
	{
		Random.InitState(8);
		var hero = Play.Hero();
		var bat = BatNextTo(hero);
		hero.RaiseState(Character.State.Blinded);

		Play.Tap(bat.GetComponent<UsableObject>(), 0.5f);

		// The blinded hero's tap must leave the bat at full health and show MISS.
		Assert.Equal(bat.hitpointsMax, bat.hitpoints);
		Assert.Contains("MISS", Labels());
	}

	// The rotating attack (swordD's critical) starts at the cell the hero faces and sweeps on clockwise from there.
	[Fact]
	public void TheRotatingAttackSweepsOnFromTheCellTheHeroFaces()
	{
		var hero = Play.Hero();
		// godMode keeps the hero unharmed while the two enemies are next to him.
		hero.godMode = true;
		Equip(hero, "swordD__setA_001_geo_pre");
		Add(hero, Attributes.Type.CriticalChance, 100);
		Play.NoPanels();
		// The hero first steps to (17,7), so the first enemy stands east of him at (18,7) and the
		// second at (18,6).
		Play.Tap(Play.At(17, 7), 2f);
		var creator = Play.Find<DungeonCreator>();
		var mushy = Resources.Load<GameObject>("Prefabs/Enemies/mushyB__setA_001_rig_pre");
		var front = creator.CreateEnemy(mushy, Play.At(18, 7)).GetComponent<Character>();
		var next = creator.CreateEnemy(mushy, Play.At(18, 6)).GetComponent<Character>();
		front.hitpoints = next.hitpoints = 100;
		var hits = new List<Character>();
		front.OnCharacterTakeDamage += d => hits.Add(front);
		next.OnCharacterTakeDamage += d => hits.Add(next);

		Play.NoPanels();
		Play.Tap(front.GetComponent<UsableObject>(), 1.5f);

		// The order matters: the enemy in front must be hit before the one beside it.
		Assert.Equal(new[] { front, next }, hits);
	}

	// Rules: an enemy whose skills are all cooling down stays in combat range while the hero is within reach of its
	// longest skill (a fister's blast, 3), not only of its shortest (the spin, 1.2).
	[Fact]
	public void WithNoSkillReadyTheLongestSkillsReachIsTheCombatRange()
	{
		var hero = Play.Hero();
		var go = Play.Find<DungeonCreator>().CreateEnemy(Resources.Load<GameObject>("Prefabs/Enemies/fisterB__setA_001_rig_pre"), Play.At(18, 7));
		var combat = go.GetComponent<CombatBehaviour>();
		foreach (var skill in combat.skills)
			skill.Use();
		// Even with the largest int passed, no skill may report itself usable.
		Assert.DoesNotContain(combat.skills, s => s.CanUse(int.MaxValue));

		Assert.True(combat.TargetInCombatRange(hero.gameObject));
	}

	[Fact]
	public void XpFollowsTheCurveLevelsUpWithToastEffectAndLootAndStopsAtTheCap()
	{
		var hero = Play.Hero();
		// Cumulative XP needed: 13 for level 2, 36 for level 3.
		Assert.Equal(13, SheetUtils.heroExpCumulative(2));
		Assert.Equal(36, SheetUtils.heroExpCumulative(3));

		hero.AddXP(12);
		Assert.Equal(1, hero.level);
		// 12 XP leaves level 1, and the 13th reaches level 2 exactly.
		hero.AddXP(1);
		Assert.Equal(2, hero.level);
		Assert.Contains("LEVEL UP", Play.All<TextMeshProUGUI>().Select(t => t.text));
		Assert.Single(Play.All<DestroyParticleSystem>(), p => p.name.StartsWith("levelUpA"));
		Engine.Run(1.5f);
		// 1.5 s after the level-up exactly one healing potion must exist.
		Assert.Single(Play.All<PotionHealingBehaviour>());

		hero.AddXP(100000);
		Assert.Equal(hero.levelCap, hero.level);
		// A huge grant stops at levelCap, with xp clamped to the cap's cumulative value; later XP
		// is ignored.
		Assert.Equal(SheetUtils.heroExpCumulative(hero.levelCap), hero.xp);
		hero.AddXP(50);
		Assert.Equal(SheetUtils.heroExpCumulative(hero.levelCap), hero.xp);
		int orbs = Play.All<XPBehaviour>().Count();
		Dungeon.active.ThrowXP(5, hero.transform.position);
		// At the cap ThrowXP makes no new orbs.
		Assert.Equal(orbs, Play.All<XPBehaviour>().Count());
	}
}
