/*
 * Tracks the player's gold, gems, gathered totals and a capacity-limited list of carried items,
 * and keeps that list in sync with the saved dungeon state. Resource values and capacity are
 * restored from IResourceData and written back to it. The item list is rebuilt from IDungeonData
 * by spawning each saved item and hiding it. AddToInventory and RemoveFromInventory move an item's
 * data between the dungeon's loose items and its inventory entries and raise events. Count is a
 * number of slots, where adjacent stackable items with the same name fill one slot.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using DataStore2;
using DataStore;

public class DungeonInventory : MonoBehaviour, Originator<IResourceData>, Originator<IDungeonData>
{
    /// <summary>
    /// Stackable items with the same name are kept next to each other, which CountInventory depends
    /// on to count a stack as one slot.
    /// </summary>
    List<InteractiveObject> inventory;
    int capacity;

    /// <summary>
    /// Running totals since the last ResetGatheredStats; spending gold or gems does not lower them.
    /// </summary>
    public int goldGathered { get; private set; }
    public int gemsGathered { get; private set; }
    public int enemiesGathered { get; private set; }

    public int gold { get; private set; }
    public int gems { get; private set; }

    /// <summary>
    /// Slots in use as computed by CountInventory, not the raw list length; it is refreshed after
    /// every change to the list.
    /// </summary>
    public int Count { get; private set; }
    public int Capacity { get => capacity; }

    public bool IsFull()
    {
        return Count >= Capacity;
    }

    /// <summary>
    /// Mirrors TryAddToInventory: a stackable item whose name is already in the list fits even when
    /// the inventory is full, because it joins that stack.
    /// </summary>
    public bool CanFit(InteractiveObject obj)
    {
        if(IsStackable(obj.type))
        {
            for(int i = 0; i < inventory.Count; i++)
            {
                if(inventory[i] != null)
                {
                    if(inventory[i].name == obj.name)
                    {
                        return true;
                    }
                }
            }
        }
        return !IsFull();
    }

    #region Events

    public event Action<InteractiveObject> OnInventoryAdd;
    public event Action<InteractiveObject> OnInventoryRemove;
    public event Action<int> OnGoldChanged;
    public event Action<int> OnGemsChanged;
    public event System.Action OnCapacityChanged;

    private void OnEnable()
    {
        // Only enemies added after this subscription get a death listener attached.
        Dungeon.active.OnCharacterAdded += OnCharacterAddedListener;
        Dungeon.active.OnCharacterRemoved += OnCharacterRemovedListener;
    }

    private void OnDisable()
    {
        if (Dungeon.active != null)
        {
            Dungeon.active.OnCharacterAdded -= OnCharacterAddedListener;
            Dungeon.active.OnCharacterRemoved -= OnCharacterRemovedListener;
        }
    }

    /// <summary>
    /// Each enemy's death adds one to enemiesGathered until the character is removed from the
    /// dungeon.
    /// </summary>
    private void OnCharacterAddedListener(Character ch)
    {
        if (ch.side == Character.Side.Enemies)
        {
            ch.OnCharacterDeath += OnEnemyDeathListener;
        }
    }

    private void OnCharacterRemovedListener(Character ch)
    {
        if (ch.side == Character.Side.Enemies)
        {
            ch.OnCharacterDeath -= OnEnemyDeathListener;
        } 
    }

    void OnEnemyDeathListener()
    {
        enemiesGathered += 1;
    }
    #endregion

    #region Serialization

    public void SetMemento(Memento<IResourceData> memento)
    {
        var data = memento.GetState();
        gold = data.gold;
        gems = data.gems;
        goldGathered = data.gathered_gold;
        gemsGathered = data.gathered_gems;
        enemiesGathered = data.gathered_enemies;

        // Capacity is not stored in the save; it is looked up again from the backpack upgrade
        // level.
        UpdateCapacity(data);
    }

    public void CreateMemento(Memento<IResourceData> memento)
    {
        var data = memento.GetState();
        data.gold = gold;
        data.gems = gems;
        data.gathered_gold = goldGathered;
        data.gathered_gems = gemsGathered;
        data.gathered_enemies = enemiesGathered;
        memento.SetState(data);
    }

    public void SetMemento(Memento<IDungeonData> memento)
    {
        var data = memento.GetState();
        UpdateContents(data);
    }

    public void CreateMemento(Memento<IDungeonData> memento)
    {
        var data = memento.GetState();
        memento.SetState(data);
    }

    private void UpdateCapacity(IResourceData rdata)
    {
        // The capacity is read from the "Upgrade_cnf" configuration under the Backpack key, with
        // the level formatted as a decimal number as the column.
        var level = rdata.upgrade(UpgradeType.Backpack);
        var query = Query.Create("Upgrade_cnf",
                                 $"{UpgradeType.Backpack}");
        capacity = Configurations.FindValue<int>(query.Get($"{level:D}"));
    }

    private void UpdateContents(IDungeonData ddata)
    {
        // Replaces the whole list, so any earlier contents are dropped.
        inventory = new List<InteractiveObject>();
        for (int i = 0; i < ddata.inventoryCount; i++)
        {
            var data = ddata.inventory(i);

            // Entries marked deleted stay in the saved data but produce no item.
            if (data.deleted)
            {
                continue;
            }

            var go = Utils.InstantiatePrefab(data.name);
            Factory.CreateItemFromData(go, data);

            var io = go.GetComponent<InteractiveObject>();
            if (!TryAddToInventory(io))
            {
                Debug.LogError("Could not add item " + data.name + " to inventory");
            }

            // Carried items exist as hidden objects and are not placed in the world.
            go.SetActive(false);
        }

        // Count is computed once after all items are loaded, and no OnInventoryAdd is raised here;
        // Start announces loaded items instead.
        Count = CountInventory();
    }
    #endregion

    #region Misc functions
    public void AddGems(InteractiveObject obj, int value)
    {
        gems       += value;
        gemsGathered += value;

        OnGemsChanged?.Invoke(gems);
    }

    public bool UseGems(int value)
    {
        if(gems < value)
        {
            return false;
        }

        gems -= value;

        OnGemsChanged?.Invoke(gems);
        return true;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            AddGold(null, 10);
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            AddGold(null, 10000);
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            AddGems(null, 100);
        }
    }

    public void AddGold(InteractiveObject obj, int value)
    {
        gold       += value;
        goldGathered += value;

        OnGoldChanged?.Invoke(gold);
    }

    public bool UseGold(int value)
    {
        if(gold < value)
        {
            return false;
        }

        gold -= value;

        OnGoldChanged?.Invoke(gold);
        return true;
    }

    /// <summary>
    /// enemiesGathered is left unchanged.
    /// </summary>
    public void ResetGatheredStats()
    {
        goldGathered = 0;
        gemsGathered = 0;
    }

    public void IncreaseCapacity(int value)
    {
        capacity += value;
        OnCapacityChanged?.Invoke();
    }

    #endregion

    /// <summary>
    /// Announces every loaded item to listeners that subscribed before Start; it relies on
    /// SetMemento(IDungeonData) having already created the list.
    /// </summary>
    void Start()
    {
        if (OnInventoryAdd != null)
        {
            foreach (var obj in inventory)
            {
                if (obj != null)
                {
                    OnInventoryAdd(obj);
                }
            }
        }
    }

    bool TryAddToInventory(InteractiveObject obj)
    {
        // A stackable item is inserted right after the last entry with the same name, ignoring
        // capacity, so the stack stays in one run; otherwise it needs a free slot.
        if (IsStackable(obj.type))
        {
            int index = inventory.FindLastIndex(i => i.name == obj.name);
            if(index >= 0)
            {
                inventory.Insert(index + 1, obj);
                return true;
            }
        }

        if(!IsFull())
        {
            inventory.Add(obj);
            return true;
        }

        return false;
    }

    public bool AddToInventory(InteractiveObject obj)
    {
        if (!TryAddToInventory(obj))
        {
            Debug.LogWarning("Could not add " + obj + " to inventory!");
            return false;
        }

        Count = CountInventory();

        // The item's data moves from the dungeon's loose items to its inventory entries so a later
        // save records it as carried.
        var ddata = DungeonState.ddata;
        var idata = Caretaker<IItemData>.GetState(obj);
        ddata.removeItem(idata);
        ddata.addInventory(idata);

        OnInventoryAdd?.Invoke(obj);
        return true;
    }

    public bool RemoveFromInventory(InteractiveObject obj)
    {
        if (!inventory.Remove(obj))
        {
            Debug.LogError("Could not remove item: " + obj.name + " from inventory");
            return false;
        }

        Count = CountInventory();

        // Reverse of AddToInventory: the item's data goes back to the dungeon's loose items.
        var ddata = DungeonState.ddata;
        var idata = Caretaker<IItemData>.GetState(obj);
        ddata.addItem(idata);
        ddata.removeInventory(idata);

        OnInventoryRemove?.Invoke(obj);
        return true;
    }

    public bool Contains(InteractiveObject obj)
    {
        return inventory.Contains(obj);
    }

    public static bool IsStackable(ItemType type)
    {
        return type == ItemType.Consumable;
    }

    int CountInventory()
    {
        var count = 0;
        var last = string.Empty;

        for (var i = 0; i < inventory.Count; i++)
        {
            // Only stackable entries can merge: a stackable entry named like the entry just before
            // it is skipped. For Potion, Potion, Sword, Potion the count is 3.
            if (IsStackable(inventory[i].type))
            if (inventory[i].name == last)
            {
                continue;
            }

            last = inventory[i].name;
            count++;
        }

        return count;
    }
}
