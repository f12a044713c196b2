using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The skills' own rules, in level 1 of a first start (the hero at 16,7 in room 2).
[Collection("engine")]
public class SkillTests
{
	static Character Spawn(string name, int col, int row)
	{
		var creator = GameObject.Find("DungeonCreator_pre").GetComponent<DungeonCreator>();
		var prefab = Resources.Load<GameObject>("Prefabs/Enemies/" + name + "__setA_001_rig_pre");
		return creator.CreateEnemy(prefab, Play.At(col, row)).GetComponent<Character>();
	}

	// The rotating attack (swordD's critical) starts at the cell the hero faces and sweeps on clockwise from there.
	[Fact]
	public void TheRotatingAttackSweepsOnFromTheCellTheHeroFaces()
	{
		var hero = Play.Hero();
		hero.godMode = true;
		GameObject sword;
		Dungeon.active.CreateItem("swordD__setA_001_geo_pre", out sword);
		hero.GetComponent<CharacterLoadout>().Equip(sword);
		var critical = new Effect();
		critical.Add(new AttributeModifier { type = Attributes.Type.CriticalChance, value = 100 });
		hero.AddEffect(critical);
		Play.NoPanels();
		Play.Tap(Play.At(17, 7), 2f);
		var front = Spawn("mushyB", 18, 7);
		var next = Spawn("mushyB", 18, 6);
		front.hitpoints = next.hitpoints = 100;
		var hits = new List<Character>();
		front.OnCharacterTakeDamage += d => hits.Add(front);
		next.OnCharacterTakeDamage += d => hits.Add(next);

		Play.NoPanels();
		Play.Tap(front.GetComponent<UsableObject>(), 1.5f);

		Assert.Equal(new[] { front, next }, hits);
	}
}
