/*
 * Holds one value that is either a character, an interactive object, a world position or nothing,
 * told apart by TargetType. Object targets cache their transform and component, so position reads
 * the live transform while a Position target returns its stored point. A default Target has type
 * None, the same state that Clear restores, so its position reads as Vector3.zero and active as
 * false. Two targets are equal only when their types match and they share a GameObject or a
 * position.
 */
using UnityEngine;

public struct Target
{
    public enum TargetType
    {
        None,
        Character,
        InteractiveObject,
        Position
    }

    private GameObject target;
    /// <summary>
    /// Has a value only for the Position type; the other constructors and Clear set it to null.
    /// </summary>
    private Vector3? targetPosition; // in world space

    Transform cached_transform;
    Character cached_character;
    InteractiveObject cached_interactive;

    TargetType type;

    public Target(Character target)
    {
        type = TargetType.Character;
        this.target = target.gameObject;

        cached_character = target;
        cached_interactive = null;
        cached_transform = target.transform;

        this.targetPosition = null;
    }

    public Target(Vector3 target)
    {
        type = TargetType.Position;
        this.target = null;
        cached_character = null;
        cached_interactive = null;
        cached_transform = null;
        targetPosition = target;
    }

    public Target(InteractiveObject target)
    {
        type = TargetType.InteractiveObject;
        this.target = target.gameObject;
        cached_character = null;
        cached_interactive = target;
        cached_transform = target.transform;
        this.targetPosition = null;
    }

    /// <summary>
    /// Stores the cell's world point as a Position target and does not refer back to the cell.
    /// </summary>
    public Target(Cell cell)
        : this(cell.ToWorld())
    {
    }

    public TargetType Type
    {
        get { return type; }
    }

    /// <summary>
    /// For object types this reads the transform each call, so it follows the object as it moves.
    /// </summary>
    public Vector3 position
    {
        get
        {
            if (type == TargetType.Character || type == TargetType.InteractiveObject)
            {
                return cached_transform.position;
            }
            else if (type == TargetType.Position)
            {
                return targetPosition.Value;
            }

            return Vector3.zero;
        }
    }

    /// <summary>
    /// Object targets follow activeInHierarchy, so a disabled parent deactivates them; None is
    /// never active.
    /// </summary>
    public bool active
    {
        get
        {
            if (type == TargetType.Character || type == TargetType.InteractiveObject)
            {
                return target.activeInHierarchy;
            }
            else
            {
                return type == TargetType.Position && targetPosition != null;
            }
        }
    }

    /// <summary>
    /// True when position can change over time because it comes from a transform.
    /// </summary>
    public bool dynamic
    {
        get
        {
            return type == TargetType.Character || type == TargetType.InteractiveObject;
        }
    }

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        Target other = (Target)obj;
        return this == other;
    }

    public override int GetHashCode()
    {
        if (type == TargetType.Character || type == TargetType.InteractiveObject)
        {
            return target.GetHashCode();
        }
        else if (type == TargetType.Position)
        {
            // Position targets hash the stored point, so two positions meant to be equal must also
            // be stored the same way.
            return targetPosition.GetHashCode();
        }
        else
        {
            return base.GetHashCode();
        }
    }

    public static bool operator ==(Target a, Target b)
    {
        if (object.ReferenceEquals(a, b))
        {
            return true;
        }

        if (a == null || b == null)
        {
            return false;
        }

        if (a.type != b.type)
        {
            return false;
        }

        // Object targets compare by GameObject identity, not by the cached component.
        if (a.type == TargetType.Character || a.type == TargetType.InteractiveObject)
        {
            return a.target == b.target;
        }
        else
        {
            // Uses Unity's Vector3 ==, which treats points that differ by a tiny amount as equal.
            return a.type == TargetType.Position && a.position == b.position;
        }
    }

    public static bool operator !=(Target a, Target b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Clear changes the struct in place, so calling it on a copy leaves the original unchanged.
    /// </summary>
    public void Clear()
    {
        type = TargetType.None;
        target = null;
        cached_character = null;
        cached_interactive = null;
        cached_transform = null;
        targetPosition = null;
    }

    /// <summary>
    /// Returns null for every other type, including InteractiveObject, so a caller must check for
    /// null instead of switching on Type.
    /// </summary>
    public Character asCharacter()
    {
        if (type == TargetType.Character)
        {
            return cached_character;
        }
        else
        {
            return null;
        }
    }

    public InteractiveObject asInteractiveObj()
    {
        if (type == TargetType.InteractiveObject)
        {
            return cached_interactive;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Vector3.zero here is also a valid point in the world, so callers should check Type first.
    /// </summary>
    public Vector3 asPosition()
    {
        if (type == TargetType.Position)
        {
            return targetPosition.Value;
        }
        else
        {
            return Vector3.zero;
        }
    }

    public GameObject asGameObject()
    {
        if (type == TargetType.Character || type == TargetType.InteractiveObject)
        {
            return target;
        }
        else
        {
            return null;
        }
    }
}
