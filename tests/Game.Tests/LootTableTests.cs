/*
 * Checks the seeded PseudoRandom and the LootTable queries: the same seed and level repeat the
 * same draws, Query honours per-entry counts and level limits, and QueryCost keeps minimum counts.
 */
using System.Linq;
using Xunit;

public class LootTableTests
{
	[Fact]
	public void PseudoRandomRepeatsForTheSameSeedAndLevel()
	{
		// The same seed and level must repeat all 20 draws, while a seed one higher must differ.
		var a = new PseudoRandom(1337, 3);
		var b = new PseudoRandom(1337, 3);
		var c = new PseudoRandom(1338, 3);
		var first = Enumerable.Range(0, 20).Select(_ => a.Next(1000)).ToList();
		Assert.Equal(first, Enumerable.Range(0, 20).Select(_ => b.Next(1000)));
		Assert.NotEqual(first, Enumerable.Range(0, 20).Select(_ => c.Next(1000)));
	}

	[Fact]
	public void QueryKeepsMinCountMaxCountAndLevelWindow()
	{
		var always = new LTGameObject { name = "always", minCount = 2, maxCount = 3, probability = 1 };
		var once = new LTGameObject { name = "once", maxCount = 1, probability = 100 };
		var deep = new LTGameObject { name = "deep", minLevel = 5, probability = 1000 };
		// The test needs filler to supply the remaining draws, so maxCount 0 acts here as no upper
		// limit.
		var filler = new LTGameObject { name = "filler", maxCount = 0, probability = 1 };
		var table = new LootTable<LTGameObject>(new[] { always, once, deep, filler }, new PseudoRandom(7)) { level = 2 };

		// At level 2, deep (minLevel 5) is left out; always gives at most 3 and once gives 1, so
		// filler must supply at least 6.
		var drawn = table.Query(10).Select(e => e.name).ToList();

		Assert.Equal(10, drawn.Count);
		Assert.DoesNotContain("deep", drawn);
		Assert.Equal(1, drawn.Count(n => n == "once"));
		Assert.InRange(drawn.Count(n => n == "always"), 2, 3);
	}

	[Fact]
	public void QueryCostKeepsMinimumCountsThatPassTheCount()
	{
		var gold = new LTGameObject { name = "gold", minCount = 3, cost = 1 };
		var table = new LootTable<LTGameObject>(new[] { gold }, new PseudoRandom(7));

		// Expects all three of gold's minCount back from QueryCost(10, 2).
		Assert.Equal(3, table.QueryCost(10, 2).Count);
	}
}
