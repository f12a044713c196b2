using System;
using System.Collections.Generic;

// A* over the grid, in the manner of J. Heyes-Jones' stlastar: the search node type decides the successors
// (AddNeighbourNode) and the step costs (GetCost); the pathfinder holds the hints and allocates the nodes.
public struct NodePosition {
    public int x;
    public int y;

    public NodePosition(int x, int y) {
        this.x = x;
        this.y = y;
    }
}

public class MapSearchNode {
    public NodePosition position;
    protected AStarPathfinder pathfinder;

    internal MapSearchNode parent;
    internal float g;
    internal float f;

    public MapSearchNode(AStarPathfinder pathfinder) {
        this.pathfinder = pathfinder;
    }

    // Offers the node at the offset to the search when the pathfinder accepts it; false when out of nodes.
    protected virtual bool AddNeighbourNode(int xOffset, int yOffset, NodePosition parentPos, AStarPathfinder search) {
        int x = position.x + xOffset;
        int y = position.y + yOffset;
        if (parentPos.x == x && parentPos.y == y) {
            return true;
        }

        NodePosition nodePos = new NodePosition(x, y);
        if (!pathfinder.ValidNode(nodePos)) {
            return true;
        }

        // No cutting of corners: a diagonal step needs both cells beside it.
        if (xOffset != 0 && yOffset != 0) {
            if (!pathfinder.ValidNode(new NodePosition(x, position.y)) || !pathfinder.ValidNode(new NodePosition(position.x, y))) {
                return true;
            }
        }

        MapSearchNode node = pathfinder.AllocateMapSearchNode(nodePos);
        if (node == null) {
            return false;
        }
        search.AddSuccessor(node);
        return true;
    }

    public virtual float GetCost(MapSearchNode successor) {
        bool diagonal = successor.position.x != position.x && successor.position.y != position.y;
        return diagonal ? AStar.SQRT2 : 1f;
    }

    internal bool GetSuccessors(AStarPathfinder search) {
        NodePosition parentPos = parent != null ? parent.position : position;
        if (!AddNeighbourNode(0, 1, parentPos, search)) return false;
        if (!AddNeighbourNode(1, 0, parentPos, search)) return false;
        if (!AddNeighbourNode(0, -1, parentPos, search)) return false;
        if (!AddNeighbourNode(-1, 0, parentPos, search)) return false;
        if (search.hintAllowDiagonals) {
            if (!AddNeighbourNode(1, 1, parentPos, search)) return false;
            if (!AddNeighbourNode(1, -1, parentPos, search)) return false;
            if (!AddNeighbourNode(-1, -1, parentPos, search)) return false;
            if (!AddNeighbourNode(-1, 1, parentPos, search)) return false;
        }
        return true;
    }
}

// The node type of CharacterMovement2's room pathfinder; it steps over the cells as MapSearchNode does.
public class MapRoomSearchNode : MapSearchNode {
    public MapRoomSearchNode(AStarPathfinder pathfinder) : base(pathfinder) {
    }
}

public class AStarPathfinder {
    public bool hintAllowDiagonals;
    public int hintAllowedTags;
    public float hintMaxSearchDistance = float.MaxValue;
    public float[,] hintCost;
    public Func<AStarPathfinder, NodePosition, bool> ValidPredicate;

    private readonly Func<AStarPathfinder, MapSearchNode> nodeFactory;
    private readonly int maxNodes;
    private int allocatedNodes;
    internal readonly List<MapSearchNode> successors = new List<MapSearchNode>(8);

    public AStarPathfinder(Func<AStarPathfinder, MapSearchNode> nodeFactory, int maxNodes) {
        this.nodeFactory = nodeFactory;
        this.maxNodes = maxNodes;
    }

    public bool ValidNode(NodePosition position) {
        return ValidPredicate == null || ValidPredicate(this, position);
    }

    // A new node at the position, or null when the search has used up its maxNodes.
    public MapSearchNode AllocateMapSearchNode(NodePosition position) {
        if (allocatedNodes >= maxNodes) {
            return null;
        }
        allocatedNodes++;
        MapSearchNode node = nodeFactory != null ? nodeFactory(this) : new MapSearchNode(this);
        node.position = position;
        return node;
    }

    public void AddSuccessor(MapSearchNode node) {
        successors.Add(node);
    }

    // A node the search did not keep goes back to the pool.
    internal void ReleaseNode() {
        allocatedNodes--;
    }

    internal void BeginSearch() {
        allocatedNodes = 0;
        successors.Clear();
    }
}

public static class AStar {
    internal const float SQRT2 = 1.41421356f;

    // The path from start to goal, both included, when the goal can be reached within the pathfinder's limits.
    public static bool Pathfind(NodePosition start, NodePosition goal, AStarPathfinder pathfinder, out List<NodePosition> path) {
        path = new List<NodePosition>();
        pathfinder.BeginSearch();

        MapSearchNode startNode = pathfinder.AllocateMapSearchNode(start);
        if (startNode == null) {
            return false;
        }
        startNode.g = 0f;
        startNode.f = Heuristic(start, goal, pathfinder.hintAllowDiagonals);

        // Lowest f first; among equal f the one nearest the goal, so that ties do not flood the map.
        var open = new PriorityQueue<MapSearchNode, (float, float)>();
        var best = new Dictionary<long, MapSearchNode>();
        var closed = new HashSet<long>();
        open.Enqueue(startNode, (startNode.f, startNode.f));
        best[Key(start)] = startNode;

        float maxDistSqr = pathfinder.hintMaxSearchDistance * pathfinder.hintMaxSearchDistance;

        while (open.Count > 0) {
            MapSearchNode node = open.Dequeue();
            long key = Key(node.position);
            if (!closed.Add(key)) {
                continue;   // an older, costlier entry of a position already expanded
            }

            if (node.position.x == goal.x && node.position.y == goal.y) {
                for (MapSearchNode n = node; n != null; n = n.parent) {
                    path.Add(n.position);
                }
                path.Reverse();
                return true;
            }

            pathfinder.successors.Clear();
            if (!node.GetSuccessors(pathfinder)) {
                return false;   // out of nodes
            }

            foreach (MapSearchNode successor in pathfinder.successors) {
                long successorKey = Key(successor.position);
                if (closed.Contains(successorKey)) {
                    pathfinder.ReleaseNode();
                    continue;
                }

                float dx = successor.position.x - start.x;
                float dy = successor.position.y - start.y;
                if (dx * dx + dy * dy > maxDistSqr) {
                    pathfinder.ReleaseNode();
                    continue;
                }

                float g = node.g + node.GetCost(successor);
                MapSearchNode known;
                if (best.TryGetValue(successorKey, out known)) {
                    pathfinder.ReleaseNode();
                    if (known.g <= g) {
                        continue;
                    }
                }

                float h = Heuristic(successor.position, goal, pathfinder.hintAllowDiagonals);
                successor.parent = node;
                successor.g = g;
                successor.f = g + h;
                best[successorKey] = successor;
                open.Enqueue(successor, (successor.f, h));
            }
        }

        return false;
    }

    private static long Key(NodePosition p) {
        return ((long)p.x << 32) | (uint)p.y;
    }

    // Manhattan distance, or octile distance when diagonal steps are allowed.
    private static float Heuristic(NodePosition a, NodePosition b, bool diagonals) {
        int dx = Math.Abs(a.x - b.x);
        int dy = Math.Abs(a.y - b.y);
        if (!diagonals) {
            return dx + dy;
        }
        return Math.Max(dx, dy) + (SQRT2 - 1f) * Math.Min(dx, dy);
    }
}
