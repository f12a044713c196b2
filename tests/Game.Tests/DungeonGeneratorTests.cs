using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DungeonGeneratorTests
{
	// D1: the editor tool generates a level from seed and level on Space: rooms and the tunnels that join them.
	[Fact]
	public void ToolGeneratesRoomsJoinedByTunnels()
	{
		Engine.Reset();
		var tool = new GameObject("tool").AddComponent<DungeonGeneratorTest>();
		tool.ltRooms = ScriptableObject.CreateInstance<LootTableAssetPreRoom>();
		tool.roomWidthPdf = AnimationCurve.Linear(0, 1, 1, 1);
		tool.level = 2;
		Engine.Step();
		Input.SetKey(KeyCode.Space);
		Engine.Step();

		// genData is a private field, read by reflection, so renaming it breaks this test at run
		// time and not at compile time.
		var genData = (DungeonGenerator.GOData)typeof(DungeonGeneratorTest).GetField("genData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool);
		Assert.True(genData.rects.Count >= 5);
		Assert.NotEmpty(genData.paths);
		// Each step of a tunnel moves exactly one cell along x or y. A diagonal step, a repeated
		// cell or a jump fails the Manhattan-distance check below.
		foreach (var tunnel in genData.paths)
			for (int i = 1; i < tunnel.coords.Count; i++)
				Assert.Equal(1, System.Math.Abs(tunnel.coords[i].x - tunnel.coords[i - 1].x) + System.Math.Abs(tunnel.coords[i].y - tunnel.coords[i - 1].y));
	}

	// The tunnels follow the cost map: a wall of high cost is walked around through its gap.
	[Fact]
	public void TunnelAvoidsCostlyCells()
	{
		var cost = new float[5, 5];
		for (int y = 0; y < 5; y++)
			for (int x = 0; x < 5; x++)
				cost[y, x] = x == 2 && y < 4 ? 1000f : 1f;
		// The cost map is indexed [y, x], row first.
		var pathfinder = new AStarPathfinder(pf => new DungeonGenerator.DungeonRoomSearchNode(pf, 0, 0), 256) { hintCost = cost };

		Assert.True(AStar.Pathfind(new NodePosition(0, 0), new NodePosition(4, 0), pathfinder, out List<NodePosition> path));
		Assert.Equal(new NodePosition(0, 0), path.First());
		Assert.Equal(new NodePosition(4, 0), path.Last());
		Assert.Contains(path, p => p.x == 2 && p.y == 4);
		Assert.DoesNotContain(path, p => p.x == 2 && p.y < 4);
	}

	// The tool's levels hold more rooms than the table's count (the default room's minCount) and fewer when placement
	// gives up (here after 5 tries): every room placed gets its tunnels.
	[Fact]
	public void EveryPlacedRoomGetsATunnel()
	{
		var flags = BindingFlags.NonPublic | BindingFlags.Instance;
		for (int level = 1; level <= 16; level++) {
			Engine.Reset();
			var tool = Object.Instantiate(Resources.Load<GameObject>("Scenes/tools/DungeonGeneratorTest")).GetComponent<DungeonGeneratorTest>();
			tool.level = level;
			Engine.Step();
			var dvData = (DVData)typeof(DungeonGeneratorTest).GetField("dvData", flags).GetValue(tool);
			// With 5 attempts, placement gives up earlier and fewer rooms are placed than with
			// 100. Both outcomes must still give every room a tunnel.
			foreach (int attempts in new[] { 100, 5 }) {
				DungeonGenerator.GenerateLevel2(dvData, out var genData, attempts);
				DungeonGenerator.Finalize(dvData, genData);
				DungeonGenerator.GenerateTunnels(dvData, genData);
				foreach (var rect in genData.rects)
					Assert.Contains(genData.paths, t => rect.IsInside(t.coords[0].x, t.coords[0].y) || rect.IsInside(t.coords.Last().x, t.coords.Last().y));
			}
		}
	}

	// A tunnel from room A to room C through room B becomes two tunnels that meet in the middle of B, one joining A and B,
	// the other B and C.
	[Fact]
	public void TunnelThroughARoomSplitsInsideIt()
	{
		// The map starts at -3, so grid cells are offset by 3. That is why the GetCell calls below
		// add 3 to both the row and the column.
		var genData = new DungeonGenerator.GOData { map = new Recti(-3, 33, -3, 11), rects = new List<DungeonGenerator.ComplexRect>() };
		foreach (int x in new[] { 0, 11, 22 })
			genData.rects.Add(new DungeonGenerator.ComplexRect(new Recti(x, x + 8, 0, 8)));
		// Range(3, 23) yields x = 3..25 on row 3. The tunnel starts inside A (0..8), crosses B
		// (11..19) and ends inside C (22..30).
		genData.paths = new List<Tunnel> { new Tunnel { coords = Enumerable.Range(3, 23).Select(x => new MathUtils.Pointi(x, 3)).ToList() } };
		var grid = new Grid();

		Assert.True(grid.FromData(genData));
		var roomB = genData.rooms[1];
		Assert.Equal(2, genData.paths.Count);
		Assert.Same(roomB, grid.GetCell(3 + 3, genData.paths[0].coords.Last().x + 3).room);
		Assert.Same(roomB, grid.GetCell(3 + 3, genData.paths[1].coords.First().x + 3).room);
		// Room B gets one door per tunnel half.
		Assert.Equal(2, roomB.doors.Count);
	}

	// J5: the edge band of a floor whose room lies off the origin runs along that room's bottom and right sides.
	[Fact]
	public void FloorEdgeRunsAlongTheRoomsBottomAndRight()
	{
		var fm = new GameObject("floor maker").AddComponent<FloorMaker>();
		fm.rng = new PseudoRandom(7);
		// No splotches are made, so the mesh holds only the base and edge layers.
		fm.minSplotches = fm.maxSplotches = 0;
		fm.splotchMaterials = new List<FloorMaker.SplotchMaterial> { new FloorMaker.SplotchMaterial { type = Splotch.Type.Base }, new FloorMaker.SplotchMaterial { type = Splotch.Type.Edge } };
		var floor = new GameObject("floor");
		fm.CreateFloorGameObject(floor, new[] { new Rect(0f, 10f, 8f, 8f), new Rect(0.5f, 10.5f, 7f, 7f) }, true);

		var edge = floor.GetComponent<MeshFilter>().mesh.vertices.Where(v => v.y > -0.04f).ToList();	// the base lies at -0.045
		float width = fm.maxWidth + fm.maxWidth2;
		Assert.Contains(edge, v => v.x < 1f);
		// Every edge vertex lies within the band width of the room's bottom (z = 10) or of its
		// right side (x = 8).
		Assert.All(edge, v => Assert.True(v.z <= 10f + width || v.x >= 8f - width));
	}
}
