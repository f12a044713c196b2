/*
 * Drives the dungeon generator by hand inside the editor. Start derives eleven seeds from the seed
 * and level, reseeds the local generator and loads level settings into DVData through
 * LoadVariables, which reads Dungeon_cnf and Instance_cnf and fills room tables. It then builds
 * room size tables from the curve and hands seeds to the generator and tables. Update runs the
 * generation steps from keys and sends the result to genData. OnDrawGizmos draws the rooms and
 * tunnels kept in genData.
 */
using UnityEngine;
using System;

public class DungeonGeneratorTest : MonoBehaviour 
{
	private DungeonGenerator.GOData genData;
	public AnimationCurve roomWidthPdf;
	public LootTableAssetPreRoom ltRooms;
	private PseudoRandom rng;
	private DVData dvData;
	public int seed = 1337;
	public int level = 1;
	private int tunnelIdx;
	
	private void Start()
	{
		// A first generator yields eleven seeds; seeds[0] then reseeds this rng before
		// LoadVariables, whose random ranges draw from it.
		rng = new PseudoRandom(this.seed, this.level);
		int[] seeds = new int[11];
		for (int i = 0; i < seeds.Length; i++)
		{
			seeds[i] = rng.Next();
		}
		int seedIndex = 0;
		rng = new PseudoRandom(seeds[seedIndex], this.level);
		seedIndex++;
		this.LoadVariables(this.seed, this.level, out this.dvData);
		// Width and height tables get the same weight per size. With sizes 6 to 9 the curve is
		// read at 6/9, 7/9, 8/9 and 1, and a negative reading becomes weight 0.
		if (this.dvData.minRoomSize > 0 && this.dvData.maxRoomSize > 0)
		{
			this.dvData.roomWidthPdf = new LootTable<LTValue<int>>(null);
			this.dvData.roomHeightPdf = new LootTable<LTValue<int>>(null);
			for (int j = this.dvData.minRoomSize; j <= this.dvData.maxRoomSize; j++)
			{
				float probability = Mathf.Max(0f, roomWidthPdf.Evaluate((float)j / (float)this.dvData.maxRoomSize));
				this.dvData.roomWidthPdf.Add(new LTValue<int>(j, probability));
				this.dvData.roomHeightPdf.Add(new LTValue<int>(j, probability));
			}
		}
		// Seeds are taken by position: with the increments below, seeds[1] goes to
		// DungeonGenerator.rng, seeds[4] to the width table, seeds[5] to the height table and
		// seeds[6] to the room table.
		DungeonGenerator.rng = new PseudoRandom(seeds[seedIndex], this.level);
		seedIndex++;
		seedIndex++;
		seedIndex++;
		if (this.dvData.roomWidthPdf != null)
		{
			this.dvData.roomWidthPdf.rng = new PseudoRandom(seeds[seedIndex], this.level);
		}
		seedIndex++;
		if (this.dvData.roomHeightPdf != null)
		{
			this.dvData.roomHeightPdf.rng = new PseudoRandom(seeds[seedIndex], this.level);
		}
		seedIndex++;
		if (this.dvData.ltRooms != null)
		{
			this.dvData.ltRooms.rng = new PseudoRandom(seeds[seedIndex], this.level);
		}
		seedIndex++;
		seedIndex++;
		seedIndex++;
		seedIndex++;
		seedIndex++;
	}
	
	/// <summary>
	/// Builds DVData for one level. Room size defaults to 6 to 9. Room counts come from the
	/// Dungeon_cnf row keyed by the level number. The room table gets a nameless filler entry and
	/// deco rooms, and the trap table gets trap rooms, both drawn from Instance_cnf rows whose
	/// level range matches.
	/// </summary>
	private void LoadVariables(int seed, int level, out DVData dvData)
	{
		dvData = new DVData();
		dvData.level = level;
		dvData.ltRooms = this.ltRooms.ToLootTable();
		dvData.ltRooms.level = level;
		dvData.ltTrapRooms = new LootTable<LTPreRoom>(null);
		dvData.minRoomSize = 6;
		dvData.maxRoomSize = 9;
		Query query = Query.Create("Dungeon_cnf", string.Format("{0:D}", dvData.level));
		// Reads a value as "base" or "base/min/max". For "10/1/3" it returns 10 plus rng.Next(1,
		// 4). A missing value gives 0, as does a part that does not parse, since int.TryParse
		// writes 0 on failure. Any other count of parts uses only the first.
		Func<string, int> funcFindAndRand = delegate(string name)
		{
			string text = Configurations.FindValue<string>(query.Get(name));
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			string[] parts = text.Split(new char[]
			{
				'/'
			});
			int value;
			int.TryParse(parts[0], out value);
			if (parts.Length == 3)
			{
				int minValue;
				int.TryParse(parts[1], out minValue);
				int maxValue;
				int.TryParse(parts[2], out maxValue);
				value += this.rng.Next(minValue, maxValue + 1);
			}
			return value;
		};
		dvData.roomCount = funcFindAndRand("rooms");
		dvData.preroomCount = funcFindAndRand("pre_rooms");
		LootTable<LTPreRoom> ltRooms = dvData.ltRooms;
		LTPreRoom ltpreRoom = new LTPreRoom();
		ltpreRoom.name = string.Empty;
		ltpreRoom.probability = 1f;
		// The filler entry must appear at least the rooms left after pre-rooms, and no fewer than
		// 2: 12 rooms with 4 pre-rooms gives 8, and 3 rooms with 2 pre-rooms gives 2.
		ltpreRoom.minCount = Mathf.Max(2, dvData.roomCount - dvData.preroomCount);
		ltRooms.Add(ltpreRoom);
		MiniCSV.Records records = Configurations.FindRecord("Instance_cnf");
		foreach (string recordKey in records.Keys)
		{
			int minLevel = 0;
			int maxLevel = 0;
			string text = records.Get<string>(recordKey, "lvl_range");
			if (string.IsNullOrEmpty(text))
			{
				continue;
			}
			string[] levelRange = text.Split(new char[]
			{
				'-'
			});
			// "3-7" keeps levels 3 to 7 inclusive, and a single number such as "5" keeps only that
			// level. A row with no range is skipped.
			if (levelRange.Length > 1)
			{
				int.TryParse(levelRange[0], out minLevel);
				int.TryParse(levelRange[1], out maxLevel);
				if (level < minLevel || level > maxLevel)
				{
					continue;
				}
			}
			else
			{
				int.TryParse(levelRange[0], out minLevel);
				if (level != minLevel)
				{
					continue;
				}
				maxLevel = minLevel;
			}
			// Only deco and trap room types are used; each may appear at most once, and other
			// types are ignored.
			text = records.Get<string>(recordKey, "type");
			if (text == InstanceType.DecoRoom.ToString())
			{
				LTPreRoom decoRoom = new LTPreRoom();
				decoRoom.name = recordKey;
				decoRoom.probability = records.Get<int>(recordKey, "prob");
				decoRoom.minLevel = minLevel;
				decoRoom.maxLevel = maxLevel;
				decoRoom.minCount = 0;
				decoRoom.maxCount = 1;
				dvData.ltRooms.Add(decoRoom);
			}
			else if (text == InstanceType.TrapRoom.ToString())
			{
				dvData.ltTrapRooms.Add(new LTPreRoom { name = recordKey, probability = records.Get<int>(recordKey, "prob"), minLevel = minLevel, maxLevel = maxLevel, minCount = 0, maxCount = 1 });
			}
		}
	}
	
	private void Update()
	{
		// Space runs the whole pipeline with a compress argument of 10; Q, W, E and R run one step
		// each, with W compressing by 1, so steps can be watched one at a time.
		if (Input.GetKeyDown(KeyCode.Space))
		{
			DungeonGenerator.GenerateLevel2(this.dvData, out this.genData, 100, 25);
			DungeonGenerator.CompressLevel(this.dvData, this.genData, 10);
			DungeonGenerator.Finalize(this.dvData, this.genData);
			DungeonGenerator.GenerateTunnels(this.dvData, this.genData);
			Debug.Log("Rooms: " + this.genData.rects.Count);
		}
		if (Input.GetKeyDown(KeyCode.Q))
		{
			DungeonGenerator.GenerateLevel2(this.dvData, out this.genData, 100, 25);
		}
		if (Input.GetKeyDown(KeyCode.W))
		{
			DungeonGenerator.CompressLevel(this.dvData, this.genData, 1);
		}
		if (Input.GetKeyDown(KeyCode.E))
		{
			DungeonGenerator.Finalize(this.dvData, this.genData);
		}
		if (Input.GetKeyDown(KeyCode.R))
		{
			DungeonGenerator.GenerateTunnels(this.dvData, this.genData);
		}
		if (Input.GetKeyDown(KeyCode.T) && this.genData != null && this.genData.paths != null)
		{
			// Cycles through 0 to paths.Count; 0 shows every tunnel and k shows only path k-1, so
			// with 3 paths it goes 0, 1, 2, 3, 0.
			this.tunnelIdx = (this.tunnelIdx + 1) % (this.genData.paths.Count + 1);
		}
	}
	
	private void OnDrawGizmos()
	{
		if (this.genData == null)
		{
			return;
		}
		foreach (DungeonGenerator.ComplexRect complexRect in this.genData.rects)
		{
			Rect rect = default(Rect);
			// The integer bounds are copied into a float Rect to get its center and size for the
			// wire cube.
			rect.Set((float)complexRect.bounds.xMin, (float)complexRect.bounds.yMin, (float)complexRect.bounds.width, (float)complexRect.bounds.height);
			Gizmos.DrawWireCube(rect.center, rect.size);
		}
		for (int i = 0; this.genData.paths != null && i < this.genData.paths.Count; i++)
		{
			if (this.tunnelIdx <= 0 || this.tunnelIdx == i + 1)
			{
				Tunnel tunnel = this.genData.paths[i];
				foreach (MathUtils.Pointi coord in tunnel.coords)
				{
					Rect cellRect = default(Rect);
					// Each tunnel coordinate is drawn as a 1 by 1 cell with its corner at the
					// coordinate.
					cellRect.Set((float)coord.x, (float)coord.y, 1f, 1f);
					Gizmos.DrawWireCube(cellRect.center, cellRect.size);
				}
			}
		}
	}
}
