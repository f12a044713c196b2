/*
 * Places an item on a dungeon grid cell and lets other code react when it is used. AddToWorld
 * finds the cell under a world position, becomes one of its occupants and its child, and, if
 * usable, listens to the cell's trigger and registers with the active dungeon. RemoveFromWorld
 * undoes these steps. Use and UseWith pass each use to subscribed handlers and return their
 * answer. The memento methods save and restore name, type, deleted flag and grid position.
 */
using UnityEngine;
using DataStore;
using DataStore2;
using System;

public class InteractiveObject : UsableObject, Originator<IItemData>
{

    #region Members

    public ItemType type;

    private Cell cell;
    public bool deleted { get; set; }

    public bool usable = true;
    public bool useOnTrigger = true;
    public bool useOnClick = true;
    public NeighborMask triggerDirection = NeighborMask.All;

    public Vector3 worldOffset = Vector3.zero;
    public Vector3 worldRotation = Vector3.zero;
    public Vector3 worldScale = Vector3.one;

    #endregion

    #region Handlers

    public delegate bool OnUseHandler(InteractiveObject obj, GameObject user);

    public event OnUseHandler OnUse;

    bool OnUseListener(GameObject user)
    {
        // Returns false when nothing is subscribed; with several subscribers only the last
        // handler's return value is used.
        return OnUse != null && OnUse(this, user);
    }

    public bool Use(GameObject user)
    {
        return OnUseListener(user);
    }

    public delegate bool OnDropHandler(InteractiveObject obj, GameObject user, Target target);

    public event OnDropHandler OnUseWith;

    public bool UseWith(GameObject user, Target target)
    {
        // An inactive target refuses the use before any handler runs.
        if (!target.active) return false;

        return OnUseWith != null && OnUseWith(this, user, target);
    }

    public event Action<IItemData> OnStateRestored;

    #endregion

    #region Component Methods

    void OnEnable()
    {
        if (usable && Dungeon.active != null) Dungeon.active.SetInteractiveActive(this, true);
    }

    void OnDisable()
    {
        if (usable && Dungeon.active != null)
        {
            Dungeon.active.SetInteractiveActive(this, false);
        }
    }

    #endregion

    #region Builder

    public void SetMemento(Memento<IItemData> memento)
    {
        var state = memento.GetState();
        name = state.name;
        deleted = state.deleted;

        if (OnStateRestored != null) OnStateRestored(memento.GetState());
    }

    public void CreateMemento(Memento<IItemData> memento)
    {
        var state = memento.GetState();
        
        // Removes the suffix Unity adds to instantiated copies, so "Door(Clone)" is saved as
        // "Door".
        state.name = name.Replace("(Clone)", string.Empty);
        state.type = type;
        state.deleted = deleted;
        
        // Off the grid, x and y keep whatever the memento already held.
        if (InWorld)
        {
            state.x = transform.position.x;
            // The map lies on the XZ plane, so grid y comes from world z.
            state.y = transform.position.z;
        }

        memento.SetState(state);
    }

    #endregion

    #region Properties

    public Cell Owner
    {
        get { return cell; }
    }

    public bool InWorld
    {
        get { return !(cell == null); }
    }

    #endregion

    #region Interface

    public void RemoveFromWorld()
    {
        if (cell == null)
        {
            Debug.LogWarning("Can't remove " + name + " from world because cell is null");
            return;
        }

        transform.parent = null;

        if (usable)
        {
            Dungeon.active.RemoveInteractive(this);

            if (useOnTrigger)
            {
                // Must drop the listener added in AddToWorld, or the cell would keep using a
                // removed object.
                cell.OnTrigger -= OnUseListener;
            }
        }

        cell.RemoveOccupant(this);

        // Clearing the cell makes InWorld false.
        cell = null;
    }

    public bool AddToWorld(Vector3 position, bool usable = true)
    {
        if (Dungeon.active == null)
        {
            return false;
        }

        cell = Dungeon.active.grid.WorldToCell(position);

        if (cell == null)
        {
            Debug.LogWarning("Can't add " + name + " to world because cell is null");
            return false;
        }

        if (cell.IsOccupant(this))
        {
            return false;
        }
        
        cell.AddOccupant(this);
        transform.parent = cell.parent;

        // The argument can only switch usability off: a field of false with an argument of true
        // stays false.
        if (this.usable && !usable)
        {
            this.usable = false;
        }

        if (this.usable)
        {
            if (useOnTrigger)
            {
                cell.OnTrigger += OnUseListener;
            }
            Dungeon.active.AddInteractive(this);

            // Only in an explored room does the dungeon's active state follow the object's active
            // state in the hierarchy.
            if (Owner.room.explored)
            {
                Dungeon.active.SetInteractiveActive(this, gameObject.activeInHierarchy);
            }
        }

        return true;
    }

    #endregion
}
