/*
 * Places random decoration prefabs on the cells of a dungeon's rooms. Populate walks every room's
 * floors, doors and walls and sends each cell to a handler chosen by its wall, door, floor,
 * tunnel, short-wall, corner and obstacle flags. Each handler filters its configured list of
 * decoration elements with CompatibleDecoration, then CreateDecorations rolls each remaining
 * element in order against its probability and instantiates one prefab from the first that passes.
 * Obstacle floors force a fallback so they always get a decoration when any compatible element has
 * prefabs. Created objects can be collected in an optional list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;
using MoreLinq;

/// <summary>
/// One candidate group of prefabs: propability is the chance this group is used once
/// CreateDecorations reaches it, and one prefab of decorations is picked at random.
/// </summary>
[Serializable]
public abstract class DecorationElement
{
  [Range(0, 1)]
  public float propability = 0.5f;
  public List<Decoration> decorations = new List<Decoration>();

    public virtual bool CompatibleDecoration(Cell cell)
  {
    return true;
  }
}

[Serializable]
public class DoorDecorationElement : DecorationElement
{
  public bool tunnel;

  /// <summary>
  /// A door element marked tunnel only fits tunnel cells, and an unmarked one only fits non-tunnel
  /// cells.
  /// </summary>
  public override bool CompatibleDecoration(Cell cell)
  {
    if(tunnel && !cell.IsType(Cell.Type.Tunnel) || !tunnel && cell.IsType(Cell.Type.Tunnel))
      return false;

    return base.CompatibleDecoration(cell);
  }
}

[Serializable]
public class FlavorDecorationElements: DecorationElement
{
  public enum Type
  {
    Sand,
    Grass,
    Water,
    Any
  }
  public Type flavor;

  public override bool CompatibleDecoration(Cell cell)
  {
    // The cell's flavour is Water if it has the Water flag, else Grass if it has Grass, else Sand;
    // an element set to Any accepts all three.
    var flavor = Type.Sand;

        if (cell.IsType(Cell.Type.Water))
            flavor = Type.Water;
        else if (cell.IsType(Cell.Type.Grass))
            flavor = Type.Grass;

        if (this.flavor != Type.Any && this.flavor != flavor)
            return false;

    return base.CompatibleDecoration(cell);
  }
}

public class DungeonPopulator : MonoBehaviour
{
    [BitMask(typeof(Cell.Type))]
    public Cell.Type floorExcludeMask;
    [BitMask(typeof(Cell.Type))]
    public Cell.Type wallExcludeMask;

    public PseudoRandom rng;

  public List<FlavorDecorationElements> wallDecorations = new List<FlavorDecorationElements>();
    public List<FlavorDecorationElements> shortWallDecorations = new List<FlavorDecorationElements>();
    public List<FlavorDecorationElements> cornerDecorations = new List<FlavorDecorationElements>();
    public List<FlavorDecorationElements> shortCornerDecorations = new List<FlavorDecorationElements>();
    public List<FlavorDecorationElements> floorDecorations = new List<FlavorDecorationElements>();
    public List<FlavorDecorationElements> obstacleDecorations = new List<FlavorDecorationElements>();
  public List<DoorDecorationElement> doorDecorations = new List<DoorDecorationElement>();

  public List<FlavorDecorationElements> tunnelWallDecorations = new List<FlavorDecorationElements>();
  public List<FlavorDecorationElements> tunnelFloorDecorations = new List<FlavorDecorationElements>();
  public List<FlavorDecorationElements> tunnelCornerDecorations = new List<FlavorDecorationElements>();

    #region Casting

    /// <summary>
    /// Identity converters that let List.ConvertAll turn each typed list into a
    /// List&lt;DecorationElement&gt; for GetDecorElements.
    /// </summary>
    static Converter<FlavorDecorationElements, DecorationElement> ConvertWall =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertCorner =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertShortWall =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertShortCorner =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertTunnelWall =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertTunnelCorner =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertFloor =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertTunnelFloor =
        d => d;
    static Converter<FlavorDecorationElements, DecorationElement> ConvertObstacle =
        d => d;
    static Converter<DoorDecorationElement, DecorationElement> ConvertDoor =
    d => d;

    #endregion

    public void Populate(Dungeon dungeon, List<GameObject> decors = null)
  {
    foreach (var room in dungeon.Rooms)
    {
      Populate(room, decors);
    }
  }

  public void Populate(Room room, List<GameObject> decors = null)
  {
    foreach (var cell in room.floors)
    {
      Populate(cell, decors);
    }
    foreach (var cell in room.doors)
    {
      Populate(cell, decors);
    }
        foreach (var cell in room.walls)
        {
            Populate(cell, decors);
        }
    }

    private void Populate(Cell cell, List<GameObject> mbDecors)
    {
        // Cells with a negative Tag get no decoration.
        if (cell.Tag < 0)
        {
            return;
        }

        if (cell.IsType(Cell.Type.Wall))
        {
            // Excluded walls are skipped before the tunnel check, so the mask also covers tunnel
            // walls.
            if (cell.IsAnyType(wallExcludeMask))
            {
                return;
            }

            if (cell.IsType(Cell.Type.Tunnel))
            {
                PopulateTunnelWall(cell, mbDecors);
                return;
            }

            if (cell.IsType(Cell.Type.ShortWall))
            {
                PopulateShortWall(cell, mbDecors);
            }
            else
            {
                PopulateWall(cell, mbDecors);
            }
        }
        else if (cell.IsType(Cell.Type.Door))
        {
            PopulateDoor(cell, mbDecors);
        }
        else if (cell.IsType(Cell.Type.Floor))
        {
            if (cell.IsAnyType(floorExcludeMask))
            {
                return;
            }
            if (cell.IsType(Cell.Type.Tunnel))
            {
                PopulateTunnelFloor(cell, mbDecors);
            }
            else
            {
                PopulateFloor(cell, mbDecors);
            }
        }
    }

  public void PopulateWall(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;

    if (cell.IsType(Cell.Type.Corner))
    {
      elements = GetDecorElements(cornerDecorations.ConvertAll(ConvertCorner),
                  cell);
    }
    else
    {
      elements = GetDecorElements(wallDecorations.ConvertAll(ConvertWall),
                  cell);
    }

    CreateDecorations(elements, cell.room.gameObject.transform,
              cell.ToWorld(), cell.gameObject.transform.rotation, decors);
  }

  public void PopulateShortWall(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;

    if(cell.IsType(Cell.Type.Corner))
    {
      elements = GetDecorElements(shortCornerDecorations.ConvertAll(ConvertShortCorner), cell);
    }
    else
    {
      elements = GetDecorElements(shortWallDecorations.ConvertAll(ConvertShortWall), cell);
    }

    CreateDecorations(elements, cell.room.gameObject.transform, cell.ToWorld(), cell.gameObject.transform.rotation, decors);
  }

  public void PopulateTunnelWall(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;

    if(cell.IsType(Cell.Type.Corner))
    {
      elements = GetDecorElements(tunnelCornerDecorations.ConvertAll(ConvertTunnelCorner), cell);
    }
    else
    {
      elements = GetDecorElements(tunnelWallDecorations.ConvertAll(ConvertTunnelWall), cell);
    }

    // Tunnel wall decorations are parented to the cell itself with no rotation, unlike other
    // walls, which use the room as parent and the cell's rotation.
    CreateDecorations(elements, cell.gameObject.transform, cell.ToWorld(), Quaternion.identity, decors);
  }

  public void PopulateFloor(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;
    bool force = false;

    if (cell.IsType(Cell.Type.Obstacle))
    {
      elements = GetDecorElements(obstacleDecorations.ConvertAll(ConvertObstacle), cell);
      // Obstacle cells must show something, so CreateDecorations falls back to the most likely
      // element if every roll fails.
      force = true;
    }
    else
    {
      elements = GetDecorElements(floorDecorations.ConvertAll(ConvertFloor), cell);
    }

    CreateDecorations(elements, cell.room.gameObject.transform, cell.ToWorld(), Quaternion.identity, decors, force);
  }

  public void PopulateTunnelFloor(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;
    elements = GetDecorElements(tunnelFloorDecorations.ConvertAll(ConvertTunnelFloor),
                cell);

    CreateDecorations(elements, cell.room.gameObject.transform,
              cell.ToWorld(), Quaternion.identity, decors);
  }

  public void PopulateDoor(Cell cell, List<GameObject> decors)
  {
    IEnumerable<DecorationElement> elements = null;
    elements = GetDecorElements(doorDecorations.ConvertAll(ConvertDoor), cell);

    var rotation = Quaternion.identity;

    // The decoration faces the first major neighbour that is also a door, turned a quarter turn
    // about the vertical axis; with no door neighbour it keeps the identity rotation.
    var neighbors = cell.GetMajorNeighbors();
    foreach (var neighbor in neighbors)
    {
      if (!neighbor.IsType(Cell.Type.Door))
        continue;

      var direction = (neighbor.ToWorld() - cell.ToWorld()).normalized;
      rotation = Quaternion.LookRotation(direction);
      rotation *= Quaternion.Euler(0, -90, 0);
      break;
    }

    CreateDecorations(elements, cell.room.gameObject.transform,
              cell.ToWorld(), rotation, decors);
  }

  /// <summary>
  /// Elements are tried in list order and the first to pass its roll wins, so earlier elements take
  /// precedence: with propability 0.3, a roll of 0.5 skips to the next element and a roll of 0.2
  /// uses this one.
  /// </summary>
  public void CreateDecorations(IEnumerable<DecorationElement> elements,
              Transform parent, Vector3 position, Quaternion rotation,
              List<GameObject> decors, bool force = false)
  {
    if (elements == null)
    {
      return;
    }

    GameObject decor = null;

        foreach (var element in elements)
        {
            // Elements without prefabs are never chosen, not even as fallback.
            if (element.decorations.Count <= 0)
            {
                continue;
            }

            if (rng.NextFloat(1) > element.propability)
            {
                continue;
            }

            var index = rng.Next(0, element.decorations.Count);
            var prefab = element.decorations.ElementAt(index);

            // A null prefab ends the call with nothing placed, even if later elements could have
            // supplied one.
            if (prefab == null)
            {
                Debug.LogError("No Decoration defined at " + index);
                return;
            }

            decor = prefab.CreateDecor(parent, position, rotation, rng);
            break;
        }

        if (decor == null)
        {
            if (force)
            {
                // elements is a lazy Where query, so enumerating it again re-runs
                // CompatibleDecoration on each element.
                var decorations = elements.Where(e => e.decorations.Count > 0);

                if (!decorations.Any())
                {
                    Debug.LogError("No suitable fallbacks for decoration!");
                    return;
                }

                // Taking the minimum of the negated probability selects the element with the
                // highest propability.
                var fallback = decorations.MinBy(e => -e.propability);
                if (fallback == null)
                {
                    Debug.LogWarning("No fallback for decoration!");
                    return;
                }

                var index = rng.Next(0, fallback.decorations.Count);
                var prefab = fallback.decorations.ElementAt(index);

                if (prefab == null)
                {
                    Debug.LogError("No Decoration defined at " + index);
                    return;
                }

                decor = prefab.CreateDecor(parent, position, rotation, rng);
            }
    }

    // decors only receives objects actually created; nothing is added when every roll failed and
    // there is no forced fallback.
    if (decors != null && decor != null)
    {
      decors.Add(decor);
    }
  }

    /// <summary>
    /// Returns a lazy filter, so compatibility is checked each time the result is enumerated.
    /// </summary>
    IEnumerable<DecorationElement> GetDecorElements(
    IEnumerable<DecorationElement> elements, Cell cell)
    {
        return elements.Where(e => e.CompatibleDecoration(cell));
    }
}
