using System.Globalization;
using System.IO;
using System.Linq;
using DataStore;
using DataStore2;
using UnityEngine;
using Xunit;

public class ConfigTests
{
	// A cell of a content table as the file has it (tables without quoted cells; key null: the first row), so the content may change.
	static string Cell(string table, string key, string column)
	{
		string file = Directory.GetFiles(Engine.ContentRoot, table + ".csv", SearchOption.AllDirectories).Single();
		string[][] lines = File.ReadAllLines(file).Select(l => l.Split(',')).ToArray();
		return lines.Skip(1).First(l => key == null || l[0] == key)[System.Array.IndexOf(lines[0], column)];
	}

	// The tables as the jobs read them: parameters, an item's row from its type's table, and an unknown row as empty.
	[Fact]
	public void QueryReadsTheContentTables()
	{
		Engine.Reset();
		Assert.Equal(int.Parse(Cell("Parameters_cnf", "base_hitpoints", "value")), Configurations.FindParameter<int>("base_hitpoints"));
		// The invariant culture reads the table's decimal point the same way under any current
		// culture.
		Assert.Equal(float.Parse(Cell("Parameters_cnf", "base_speed", "value"), CultureInfo.InvariantCulture), Configurations.FindParameter<float>("base_speed"));

		var item = DB.Instance.CreateItem();
		item.type = ItemType.Equipment;
		item.name = Cell("Equipment_cnf", null, "key");
		var query = Query.Create(item);
		Assert.Equal(Cell("Equipment_cnf", item.name, "type"), Configurations.FindValue<string>(query.Get("type")));
		Assert.Equal(int.Parse(Cell("Equipment_cnf", item.name, "price")), Configurations.FindValue<int>(query.Get("price")));

		var unknown = Query.Create("Equipment_cnf", "no_such_item");
		// An unknown row yields the type's default, 0 or "", rather than throwing.
		Assert.Equal(0, Configurations.FindValue<int>(unknown.Get("price")));
		Assert.Equal("", Configurations.FindValue<string>(unknown.Get("type")));
	}

	// D9: a quoted cell keeps its commas (the shop's item lists), and each listed item is a row of its table.
	[Fact]
	public void QuotedCellHoldsTheShopList()
	{
		Engine.Reset();
		// The shop list is one quoted cell, which the game's reader keeps whole before it is split
		// here.
		string[] forSale = Configurations.FindValue<string>(Query.Create("Shop_cnf", "1").Get("Equipment")).Split(',');
		Assert.True(forSale.Length > 1);
		var equipment = Configurations.FindRecord("Equipment_cnf");
		Assert.All(forSale, name => Assert.Contains(name, equipment.Keys));
	}

	// C1, C2: damage dice as the tables write them, kept packed in Attributes.damage, roll within their range.
	[Theory]
	[InlineData("2d6+3", 0, 5, 15)]
	[InlineData("1d4-1", 0, 0, 3)]
	[InlineData("d8", 0, 1, 8)]
	[InlineData("5", 0, 5, 5)]
	[InlineData("-", 0, 0, 0)]
	[InlineData("1d4", 6, 7, 10)]
	public void DiceRollWithinTheirRange(string text, int elementalBonus, int min, int max)
	{
		Engine.Reset();
		// The dice are packed and unpacked first, so the checks run on the packed form the game
		// stores. For example, "1d4" with a bonus of 6 gives 1+6 to 4+6, that is 7 to 10; "-"
		// gives 0 to 0.
		var dice = Dice.Unpack(Dice.Parse(text, elementalBonus).Pack());
		Dice.GetMinMax(dice, out int low, out int high);
		Assert.Equal((min, max), (low, high));
		// Both ends must come up. For "2d6+3" each end has a 1/36 chance per roll, so missing one
		// over 500 rolls has a chance of about (35/36)^500, under one in a million.
		var rolls = Enumerable.Range(0, 500).Select(_ => dice.Roll()).ToList();
		Assert.Equal(min, rolls.Min());
		Assert.Equal(max, rolls.Max());
	}
}
