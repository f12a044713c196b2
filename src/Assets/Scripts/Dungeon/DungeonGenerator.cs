/*
 * Lays out a dungeon in stages that share one GOData. GenerateLevel2 draws normal and trap rooms
 * from their tables, sizes each from a premade layout or at random, and places them at random
 * spots that keep a gap of at least 4 cells, widening the search region as tries fail.
 * CompressLevel pulls rooms toward their mean center one cell at a time, and Finalize sets the map
 * bounds from the rooms' final bounds. GenerateTunnels then keeps only near-neighbour room pairs
 * and joins each with an A* path over a per-cell cost grid. Finalize must run after any
 * compression and before GenerateTunnels, and the static rng must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using DataStore;

/// <summary>
/// One corridor: the ordered A* cells, in map coordinates.
/// </summary>
public class Tunnel {
	public List<MathUtils.Pointi> coords;
}

public class DungeonGenerator {
	/// <summary>
	/// Shared result of the stages: rects comes from GenerateLevel2, map from Finalize, paths from
	/// GenerateTunnels.
	/// </summary>
	public class GOData {
		public List<ComplexRect> rects;
		public List<Tunnel> paths;
		public Recti map;
		public List<Room> rooms;
		public Cell entrance;
		public Cell exit;
		public List<Cell> specials;
	}

	/// <summary>
	/// A room footprint; featureData is set only for premade rooms, and its door and prefab coords
	/// are offsets from bounds.xMin/yMin.
	/// </summary>
	public class ComplexRect {
		public Recti bounds { get; private set; }
		public FeatureData featureData;
		public ComplexRect(Recti bounds) {
			this.bounds = bounds;
		}

		/// <summary>
		/// Walks the perimeter once, treating xMax/yMax as exclusive: for x 0..3, y 0..2 it yields
		/// (0,0),(1,0),(2,0),(2,1),(1,1),(0,1). A 1x1 rect yields nothing.
		/// </summary>
		public IEnumerable<MathUtils.Pointi> GetBoundary() {
			int x = bounds.xMin;
			int y = bounds.yMin;
			while(x < bounds.xMax - 1) { yield return new MathUtils.Pointi(x,y); x++; }
			while(y < bounds.yMax - 1) { yield return new MathUtils.Pointi(x,y); y++; }
			while(x > bounds.xMin)     { yield return new MathUtils.Pointi(x,y); x--; }
			while(y > bounds.yMin)     { yield return new MathUtils.Pointi(x,y); y--; }
		}

		/// <summary>
		/// Integer halving, so x 2..7 gives center x 4.
		/// </summary>
		public MathUtils.Pointi center {
			get {
				return new MathUtils.Pointi(bounds.xMin + ((bounds.xMax - bounds.xMin)/2), bounds.yMin + ((bounds.yMax - bounds.yMin)/2));
			}
		}

		static IEnumerable<MathUtils.Pointi> Yield(MathUtils.Pointi p) { yield return p; }

		/// <summary>
		/// For each door pair, adds each door's squared offset from its own center to the squared
		/// door-to-door gap and keeps the minimum. A room without featureData uses only its center,
		/// so its offset term is zero.
		/// </summary>
		public static int DistanceSqr(ComplexRect a, ComplexRect b) {
			IEnumerable<MathUtils.Pointi> aPoints = (a.featureData != null) ? a.featureData.doors.Select(d=>new MathUtils.Pointi(a.bounds.xMin+d.coord.x, a.bounds.yMin+d.coord.y)) : Yield(a.center);
			IEnumerable<MathUtils.Pointi> bPoints = (b.featureData != null) ? b.featureData.doors.Select(d=>new MathUtils.Pointi(b.bounds.xMin+d.coord.x, b.bounds.yMin+d.coord.y)) : Yield(b.center);

			float min = float.MaxValue;
			foreach(var n in aPoints) {
				float na = MathUtils.DistSqr(n, a.center);
				foreach(var m in bPoints) {
					float nb = MathUtils.DistSqr(m, b.center);
					float nm = na + nb + MathUtils.DistSqr(n, m);
					if(nm < min) min = nm;
				}
			}
			return (int)min;
		}

		public bool IsInside(int x, int y) {
			if(bounds == null) { return false; }
			if(!bounds.IsInside(x,y)) { return false; }
			return true;
		}

		/// <summary>
		/// Returns 0 for cells beyond the one-cell ring around the rect or strictly inside it, 1
		/// along the band of outer ring plus edge cells, and 100 in the 2x2 corner blocks. For x,y
		/// 0..5: (2,-1) gives 1, (-1,-1) and (0,0) give 100, (2,2) gives 0.
		/// </summary>
		public int GetRelative(int x, int y) {
			if(x < bounds.xMin-1 || x > bounds.xMax) return 0; 
			if(y < bounds.yMin-1 || y > bounds.yMax) return 0; 
			if(x > bounds.xMin && x < bounds.xMax-1 && y > bounds.yMin && y < bounds.yMax-1) return 0;
			if(x != bounds.xMin-1 && x != bounds.xMin && x != bounds.xMax-1 && x != bounds.xMax) return 1;
			if(y != bounds.yMin-1 && y != bounds.yMin && y != bounds.yMax-1 && y != bounds.yMax) return 1;
			return 100;
		}

		public void Shift(int x, int y) {
			bounds.xMin += x;
			bounds.yMin += y;
			bounds.xMax += x;
			bounds.yMax += y;
		}

		/// <summary>
		/// Width and height are read before xMin changes, so the size is kept.
		/// </summary>
		public void Move(int x, int y) {
			int width  = bounds.width;
			int height = bounds.height;
			bounds.xMin = x;
			bounds.xMax = x + width;
			bounds.yMin = y;
			bounds.yMax = y + height;
		}

		public override string ToString() {
			return bounds.ToString();
		}

		public bool Intersect(ComplexRect other, int margin = 0) {
			Recti intersect = Recti.intersection(bounds, other.bounds, margin);
			if(intersect == null) return false;
			return true;
		}

		/// <summary>
		/// Sums the per-axis gaps between the rects, each clamped at 0. For x 10..15 against x 0..6
		/// with overlapping y, this gives 10-6 = 4. Touching or overlapping rects give 0.
		/// </summary>
		public int DistanceTo(ComplexRect other) {
			int distance = 0;
			if(bounds.xMin > other.bounds.xMin) {
				distance += Math.Max(0, bounds.xMin - other.bounds.xMax);
			} else {
				distance += Math.Max(0, other.bounds.xMin - bounds.xMax);
			}

			if(bounds.yMin > other.bounds.yMin) {
				distance += Math.Max(0, bounds.yMin - other.bounds.yMax);
			} else {
				distance += Math.Max(0, other.bounds.yMin - bounds.yMax);
			}

			return distance;
		}
	}
	/// <summary>
	/// Must be assigned before GenerateLevel2 or CompressLevel runs.
	/// </summary>
	public static PseudoRandom rng;

	private static StringBuilder _sb;
	/// <summary>
	/// The body is empty, so every log call here has no effect.
	/// </summary>
	private static void AppendLog(string msg) {
	}

	/// <summary>
	/// A* node whose world coordinates map to hintCost[y-yOffset, x-xOffset].
	/// </summary>
	public class DungeonRoomSearchNode : MapSearchNode {
		int xOffset;
		int yOffset;
		public DungeonRoomSearchNode(AStarPathfinder _pathfinder, int xOffset, int yOffset) : base(_pathfinder) {
			this.xOffset = xOffset;
			this.yOffset = yOffset;
		}
		/// <summary>
		/// Skips the parent and cells outside the cost grid. It returns false only when the
		/// pathfinder allocates no node.
		/// </summary>
		protected override bool AddNeighbourNode (int xOffset, int yOffset, NodePosition parentPos, AStarPathfinder aStarSearch)
		{
			int x = position.x+xOffset;
			int y = position.y+yOffset;
			if(parentPos.x == x && parentPos.y == y) { return true; }
			if(x < this.xOffset || x >= this.xOffset + pathfinder.hintCost.GetLength(1)) { return true; }
			if(y < this.yOffset || y >= this.yOffset + pathfinder.hintCost.GetLength(0)) { return true; }
			if(parentPos.x != x || parentPos.y != y) {
				NodePosition nodePos = new NodePosition(x, y);
				MapSearchNode newNode = pathfinder.AllocateMapSearchNode(nodePos);
				
				if(newNode == null) {
					return false;
				}
				aStarSearch.AddSuccessor (newNode);
			}
			return true;
		}

		/// <summary>
		/// The cost of stepping onto a cell is that cell's entry in the grid.
		/// </summary>
		public override float GetCost (MapSearchNode successor)
		{
			return pathfinder.hintCost[successor.position.y-yOffset, successor.position.x-xOffset];
		}
	}

	/// <summary>
	/// Builds a pair graph in the lower triangle, graph[j,i] with j&gt;i, holding the DistanceSqr
	/// of rooms i and j.
	/// </summary>
	public static void GenerateTunnels(DVData data, GOData genData) {
		genData.paths = new List<Tunnel>();

		List<ComplexRect> rects = genData.rects;
		int[,] graph = new int[rects.Count,rects.Count];

		for(int i = 0; i < rects.Count; i++) {
			for(int j = i+1; j < rects.Count; j++) {
				graph[j,i] = ComplexRect.DistanceSqr(rects[i], rects[j]);
				for(int k = 0; k < rects.Count; k++) {
					int distI = ComplexRect.DistanceSqr(rects[k], rects[i]);
					int distJ = ComplexRect.DistanceSqr(rects[k], rects[j]);
					// A pair is dropped when some third room is strictly nearer to both. The
					// strict test stops i or j from pruning their own pair, since one of the two
					// distances equals graph[j,i]. Pairs at distance 0 also get no tunnel.
					if(distI < graph[j,i] && distJ < graph[j,i]) {
						graph[j,i] = 0;
						break;
					}
				}
			}
		}

		// Mirrors each kept weight into graph[j,i] for j<i, so the matrix becomes symmetric.
		for(int i = 0; i < graph.GetLength(1); i++) {
			for(int j = 0; j < i; j++) {
				if(graph[j,i] > 0) {
					graph[i,j] = graph[j,i];
				} else if(graph[i,j] > 0) {
					graph[j,i] = graph[i,j];
				}
			}
		}

		// Cost grid indexed [y-map.yMin, x-map.xMin]. Each cell sums GetRelative over all rooms:
		// sum 0 costs 1 (open ground or a room floor), 1..99 costs 1.5 (next to walls), and 100 or
		// more costs 100.
		float[,] cost = new float[genData.map.height, genData.map.width];
		for(int y = genData.map.yMin; y < genData.map.yMax; y++) {
			for(int x = genData.map.xMin; x < genData.map.xMax; x++) {
				int sum = 0;
				for(int k = 0; k < genData.rects.Count; k++) {
					var rect = genData.rects[k];
					int mark = rect.GetRelative(x,y);

					// A side cell becomes 100 unless a door sits on it or it lies just outside a
					// door on that door's edge.
					if(mark == 1 && rect.featureData != null) {
						var found = rect.featureData.doors.Any(d=> {
							int dX = rect.bounds.xMin + d.coord.x;
							int dY = rect.bounds.yMin + d.coord.y;
							if(dX == x && dY == y) { return true; }
							if(dX == rect.bounds.xMin)  { return dX == x+1 && dY == y; }
							if(dX == rect.bounds.xMax-1)  { return dX == x-1 && dY == y; }
							if(dY == rect.bounds.yMin)  { return dX == x && dY == y+1; }
							if(dY == rect.bounds.yMax-1)  { return dX == x && dY == y-1; }
							return false;
						});
						if(!found) mark = 100;
					}

					// A floor cell under a blocking prefab counts as wall.
					if(mark == 0 && rect.featureData != null) {
						var found = rect.featureData.prefabs.Any(p => {
							int pX = rect.bounds.xMin + p.coord.x;
							int pY = rect.bounds.yMin + p.coord.y;
							return pX == x && pY == y && p.blocking;
						});
						if(found) mark = 100;
					}
					sum += mark;
				}
				if(sum == 0) { cost[y-genData.map.yMin, x-genData.map.xMin] = 1f; }
				else if(sum > 0 && sum < 100) { cost[y-genData.map.yMin, x-genData.map.xMin] = 1.5f; }
				else if(sum >= 100) { cost[y-genData.map.yMin, x-genData.map.xMin] = 100f; }
			}
		}

		// Nodes get the map's min corner as offset, so path positions come out in world
		// coordinates.
		AStarPathfinder pathfinder = new AStarPathfinder((_pathfinder)=>{
			return new DungeonRoomSearchNode(_pathfinder, genData.map.xMin, genData.map.yMin);
		}, 2048);
		pathfinder.hintAllowDiagonals = false;
		pathfinder.hintCost = cost;

		// Pairs are routed in index order. Cells of each found path drop to 0.5, so later tunnels
		// tend to reuse earlier corridors.
		for(int i = 0; i < rects.Count; i++) {
			var src = rects[i];
			var srcCenter = src.center;
			// A center can land on a costly cell, such as a blocking prefab, so it is nudged
			// first.
			AlignCenter(ref srcCenter, genData.map, cost);
			for(int j = i+1; j < graph.GetLength(0); j++) {
				if(graph[j,i] > 0) {
					var dst = rects[j];
					var dstCenter = dst.center;
					AlignCenter(ref dstCenter, genData.map, cost);

					List<NodePosition> path;
					if(AStar.Pathfind(new NodePosition(srcCenter.x, srcCenter.y), new NodePosition(dstCenter.x, dstCenter.y), pathfinder, out path)) {
						genData.paths.Add(new Tunnel{coords=path.Select(p=>new MathUtils.Pointi(p.x,p.y)).ToList()});
						foreach(var p in path) {
							cost[p.y-genData.map.yMin, p.x-genData.map.xMin] = 0.5f;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Keeps p if its cell costs 1 or less. Otherwise it moves to the cheapest cell in the 3x3
	/// block, clipped to the grid, taking the first on ties. p must lie inside rect or the indexing
	/// throws.
	/// </summary>
	static void AlignCenter(ref MathUtils.Pointi p, Recti rect, float[,] cost) {
		int X = p.x - rect.xMin;
		int Y = p.y - rect.yMin;
		if(cost[Y, X] <= 1) {
			return;
		}
		float minCost = float.MaxValue;
		for(int x = X-1; x <= X+1; x++) {
			if(x < 0 || x >= rect.width) continue;
			for(int y = Y-1; y <= Y+1; y++) {
				if(y < 0 || y >= rect.height) continue;

				if(cost[y,x] < minCost) {
					minCost = cost[y,x];
					p.x = x + rect.xMin;
					p.y = y + rect.yMin;
				}
			}	
		}
  	}


  	/// <summary>
  	/// Runs iterations × room count steps, visiting rooms round-robin. The mean center is
  	/// recomputed every step, and an empty list runs no steps.
  	/// </summary>
  	public static void CompressLevel(DVData data, GOData genData, int iterations = 1000) {
  		AppendLog("--- Compressing");
		AppendLog("  iterations: " + iterations);
		int max = iterations * genData.rects.Count;
		int coll = 0;
  		for(int i = 0; i < max; i++) {
			ComplexRect r = genData.rects[i%genData.rects.Count];
			MathUtils.Pointi center = new MathUtils.Pointi(
				Mathf.RoundToInt((float)genData.rects.Average(_=>_.center.x)),
				Mathf.RoundToInt((float)genData.rects.Average(_=>_.center.y))
			);
			MathUtils.Pointi force = center - r.center;
			// Moves one axis only, by the sign of the offset, so a room already level with the
			// center on that axis stays put.
			if(rng.NextFloat() > 0.5f) {
				force.x = Math.Sign(force.x);
				force.y = 0;
			} else {
				force.x = 0;
				force.y = Math.Sign(force.y);
			}

			r.Shift(force.x, force.y);
			for(int j = 0; j < genData.rects.Count; j++) {
				if(i % genData.rects.Count == j) continue;
				// Undoes the step if any other room comes within a gap of 4; coll counts these
				// undone steps.
				if(r.DistanceTo(genData.rects[j]) < 4) {
					coll++;
					// Undo
					r.Shift(-force.x, -force.y);
					break;
				}
			}
		}

		AppendLog("  compressed: " + max +  "/" + coll);
  	}

  	/// <summary>
  	/// A missing asset gives an empty FeatureData. A failed deserialize only logs and returns null,
  	/// and the room is then handled like a plain one.
  	/// </summary>
  	static FeatureData GetFeatureData(TextAsset fta) {
  		if(fta == null) {
  			Debug.LogError("Features could not be loaded!");
  			return new FeatureData();
  		}

		FeatureData data = Serialization.deserializeProtoObject<FeatureData>(fta.bytes);
		if (data == null) {
			Debug.LogError("Error while trying to deserialize feature data");
		}
		return data;
  	}
  	static ComplexRect GetPremadeLayout(TextAsset ta) {
		if(ta == null) {
  			Debug.LogError("TextAsset could not be loaded");
  			return null;
  		}

		LayoutData ld = Serialization.deserializeProtoObject<LayoutData>(ta.bytes);
		return new ComplexRect(new Recti(ld.add.xMin, ld.add.xMax, ld.add.yMin, ld.add.yMax));
  	}

	/// <summary>
	/// The square region has side sqrt(roomCount)·(maxRoomSize+2); 16 rooms with max size 8 give
	/// 4·10 = 40.
	/// </summary>
	public static void GenerateLevel2(DVData data, out GOData genData, int max_attempts = 100, int grow_threshold = 25) {
		genData = new GOData();
		genData.rects = new List<ComplexRect>(data.roomCount);

		genData.specials = new List<Cell>();
		AppendLog("--- Generating level");

		Recti region = new Recti(0, (int)(Math.Sqrt(data.roomCount) * (data.maxRoomSize+2)), 
							0, (int)(Math.Sqrt(data.roomCount) * (data.maxRoomSize+2)));

		// Normal and trap rooms together make roomCount and are shuffled together.
		IList<LTPreRoom> rooms = data.ltRooms.Query(data.roomCount-data.preroomCount);
		IList<LTPreRoom> traps = data.ltTrapRooms.Query(data.preroomCount);
		List<LTPreRoom> eachRoom = rooms.Concat(traps).ToList();
		Utils.Shuffle(eachRoom, rng);
		foreach(var r in eachRoom) {
			int num_attempts = 0;
			int num_grows = 0;
			ComplexRect rect = null;

			TextAsset premadeLayout = r.Instantiate();
			if(premadeLayout != null) {
				rect = GetPremadeLayout(premadeLayout);
				rect.featureData = GetFeatureData(r.features.Instantiate());
			} else {
				int width  = rng.Next(data.minRoomSize, data.maxRoomSize);
				int height = rng.Next(data.minRoomSize, data.maxRoomSize);
				rect = new ComplexRect(new Recti(0,width,0,height));
			}
			

			for(; num_attempts < max_attempts; num_attempts++) {
				int x = rng.Next(region.xMin, region.xMax);
				int y = rng.Next(region.yMin, region.yMax);
				rect.Move(x,y);
				
				// The same 4-cell gap is used in CompressLevel.
				bool disjoint = genData.rects.All(other=>rect.DistanceTo(other) >= 4);
				if(disjoint) {
					genData.rects.Add(rect);					
					AppendLog("  rect: " + num_attempts + "/" + num_grows);
					break;
				} else if((num_attempts+1) % grow_threshold == 0) {
					num_grows++;
					region.expand(data.maxRoomSize / 2);
				}
			}

			// Reached only if the room never fit. Placement then stops, leaving fewer rooms than
			// requested.
			if(num_attempts == max_attempts) {
				Debug.LogError("Break out of infinite loop!");
				break;
			}
		}
	}

	/// <summary>
	/// Reads rects[0], so at least one room must have been placed. The map is the union of all room
	/// bounds, then expand(3) widens it.
	/// </summary>
	public static void Finalize(DVData data, GOData genData) {
		genData.map = new Recti(genData.rects[0].bounds);
		for(int i = 1; i < genData.rects.Count; i++) {
			genData.map.expand(genData.rects[i].bounds);
		}
		genData.map.expand(3);
		AppendLog("--- Finalizing");
		AppendLog("  " + genData.map);

		_sb = null;
	}
}
