/*
 * Holds the settings for generating one dungeon level as public fields. These cover room size
 * limits and counts, how many enemies, breakables, chests and floor gold piles to place and their
 * values, trap and instance counts, loot ratios and weighted tables. ToString prints a count
 * summary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using DataStore;

public class DVData {
	public int level;
	public int minRoomSize;
	public int maxRoomSize;
	public int roomCount;
	public int preroomCount;
	public int enemyCount;
	public int breakableCount;
	public int chestCount;
	public int bigChestCount;
	public int floorGoldCount;

	/// <summary>
	/// Each value field pairs with the count field of the same prefix, and ToString prints it in
	/// parentheses after that count.
	/// </summary>
	public int breakableValue;
	public int chestValue;
	public int bigChestValue;
	public int floorGoldValue;

	public int trapCount;
	public int instanceCount;
	public int obstacleCount;

	public int goldBase;
	/// <summary>
	/// This is the only field given an initial value; every other number starts at zero and every
	/// table and list at null until assigned.
	/// </summary>
	public bool tailLocker = false;

	public float goldRatio;
	public float gearRatio;
	public float consuRatio;
	public float runeRatio;
	public float trapRoomChance;

	//--- Loot Tables
	public LootTable<LTPreRoom> 	ltRooms;
	public LootTable<LTPreRoom>		ltTrapRooms;
	public LootTable<LTValue<string>> 	ltEnemies;
	public LootTable<LTValue<string>> 	ltInstances;

	public LootTable<LTGameObject> 		lootFloorGold;
	public LootTable<LTGameObject> 		lootBreakable;
	public LootTable<LTGameObject> 		lootChest;
	public LootTable<LTGameObject> 		lootEnemy;
	public LootTable<LTGameObject> 		lootBigChest;
	public LootTable<LTGameObject> 		lootLevelUp;

	public List<string> 			traps;

	public LootTable<LTValue<int>>		roomWidthPdf;
	public LootTable<LTValue<int>>		roomHeightPdf;
	/// <summary>
	/// Writes one two-space-indented line for only some fields; room sizes, ratios and tables are
	/// left out. For example, chestCount 3 with chestValue 120 gives "  chestCount: 3 (120)".
	/// </summary>
	public override string ToString ()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat("  level: {0}\n", level);
		sb.AppendFormat("  roomCount: {0}\n", roomCount);
		sb.AppendFormat("  enemyCount: {0}\n", enemyCount);
		sb.AppendFormat("  breakableCount: {0} ({1})\n", breakableCount, breakableValue);
		sb.AppendFormat("  chestCount: {0} ({1})\n", chestCount, chestValue);
		sb.AppendFormat("  bigChestCount: {0} ({1})\n", bigChestCount, bigChestValue);
		sb.AppendFormat("  floorGoldCount: {0} ({1})\n", floorGoldCount, floorGoldValue);
		sb.AppendFormat("  instanceCount: {0}\n", instanceCount);
		sb.AppendFormat("  trapCount: {0}\n", trapCount);
		sb.AppendFormat("  gold base: {0}\n", goldBase);
		return sb.ToString();
	}
}
