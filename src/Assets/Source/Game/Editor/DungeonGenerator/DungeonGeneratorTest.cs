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
		rng = new PseudoRandom(this.seed, this.level);
		int[] array = new int[11];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = rng.Next();
		}
		int num = 0;
		rng = new PseudoRandom(array[num], this.level);
		num++;
		this.LoadVariables(this.seed, this.level, out this.dvData);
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
		DungeonGenerator.rng = new PseudoRandom(array[num], this.level);
		num++;
		num++;
		num++;
		if (this.dvData.roomWidthPdf != null)
		{
			this.dvData.roomWidthPdf.rng = new PseudoRandom(array[num], this.level);
		}
		num++;
		if (this.dvData.roomHeightPdf != null)
		{
			this.dvData.roomHeightPdf.rng = new PseudoRandom(array[num], this.level);
		}
		num++;
		if (this.dvData.ltRooms != null)
		{
			this.dvData.ltRooms.rng = new PseudoRandom(array[num], this.level);
		}
		num++;
		num++;
		num++;
		num++;
		num++;
	}
	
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
		Func<string, int> funcFindAndRand = delegate(string name)
		{
			string text = Configurations.FindValue<string>(query.Get(name));
			if (string.IsNullOrEmpty(text))
			{
				return 0;
			}
			string[] array = text.Split(new char[]
			{
				'/'
			});
			int num2;
			int.TryParse(array[0], out num2);
			if (array.Length == 3)
			{
				int num3;
				int.TryParse(array[1], out num3);
				int maxValue;
				int.TryParse(array[2], out maxValue);
				num2 += this.rng.Next(num3, maxValue + 1);
			}
			return num2;
		};
		dvData.roomCount = funcFindAndRand("rooms");
		dvData.preroomCount = funcFindAndRand("pre_rooms");
		LootTable<LTPreRoom> ltRooms = dvData.ltRooms;
		LTPreRoom ltpreRoom = new LTPreRoom();
		ltpreRoom.name = string.Empty;
		ltpreRoom.probability = 1f;
		ltpreRoom.minCount = Mathf.Max(2, dvData.roomCount - dvData.preroomCount);
		ltRooms.Add(ltpreRoom);
		MiniCSV.Records records = Configurations.FindRecord("Instance_cnf");
		foreach (string current in records.Keys)
		{
			int num = 0;
			int num2 = 0;
			string text = records.Get<string>(current, "lvl_range");
			if (string.IsNullOrEmpty(text))
			{
				continue;
			}
			string[] array = text.Split(new char[]
			{
				'-'
			});
			if (array.Length > 1)
			{
				int.TryParse(array[0], out num);
				int.TryParse(array[1], out num2);
				if (level < num || level > num2)
				{
					continue;
				}
			}
			else
			{
				int.TryParse(array[0], out num);
				if (level != num)
				{
					continue;
				}
				num2 = num;
			}
			text = records.Get<string>(current, "type");
			if (text == InstanceType.DecoRoom.ToString())
			{
				LTPreRoom ltpreRoom2 = new LTPreRoom();
				ltpreRoom2.name = current;
				ltpreRoom2.probability = records.Get<int>(current, "prob");
				ltpreRoom2.minLevel = num;
				ltpreRoom2.maxLevel = num2;
				ltpreRoom2.minCount = 0;
				ltpreRoom2.maxCount = 1;
				dvData.ltRooms.Add(ltpreRoom2);
			}
			else if (text == InstanceType.TrapRoom.ToString())
			{
				dvData.ltTrapRooms.Add(new LTPreRoom { name = current, probability = records.Get<int>(current, "prob"), minLevel = num, maxLevel = num2, minCount = 0, maxCount = 1 });
			}
		}
	}
	
	private void Update()
	{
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
			this.tunnelIdx = (this.tunnelIdx + 1) % (this.genData.paths.Count + 1);
		}
	}
	
	private void OnDrawGizmos()
	{
		if (this.genData == null)
		{
			return;
		}
		foreach (DungeonGenerator.ComplexRect current in this.genData.rects)
		{
			Rect rect = default(Rect);
			rect.Set((float)current.bounds.xMin, (float)current.bounds.yMin, (float)current.bounds.width, (float)current.bounds.height);
			Gizmos.DrawWireCube(rect.center, rect.size);
		}
		for (int i = 0; this.genData.paths != null && i < this.genData.paths.Count; i++)
		{
			if (this.tunnelIdx <= 0 || this.tunnelIdx == i + 1)
			{
				Tunnel tunnel = this.genData.paths[i];
				foreach (MathUtils.Pointi current2 in tunnel.coords)
				{
					Rect rect2 = default(Rect);
					rect2.Set((float)current2.x, (float)current2.y, 1f, 1f);
					Gizmos.DrawWireCube(rect2.center, rect2.size);
				}
			}
		}
	}
}
