/*
 * Builds and pages the item list for one shop tab that sells a single item type. SetData takes the
 * shop object, the upgrade table and a shared list of purchased item names, then UpdateContent
 * gathers the configured items for shop levels 1 up to the current upgrade level, sorts them and
 * fills the slots for the current page. Remaining stock per entry is derived by counting matching
 * names in the purchase list, so that list carries purchases between fills. When a slot reports a
 * purchase, the name is recorded and the item's prefab is created once per stack unit. Each copy
 * goes into the inventory or onto the ground at the player's position.
 */
using DarkTonic.MasterAudio;
using DataStore2;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ShopInventoryUI : MonoBehaviour, ShopContent
{
    /// <summary>
    /// One shop row. minLevel is the shop level whose row listed the item, and customOrder is the
    /// equipment tier value, left at 0 for other types.
    /// </summary>
    private class ItemData
    {
        public int minLevel;
        public int price;
        public int stack;
        public int stock;
        public int customOrder;
        public IItemData idata;
    }

    [SerializeField] private ItemType type;
    [SerializeField] private List<ShopInventorySlotUI> slots;
    [SerializeField] private ResourceAsset lootAsset;

    [SerializeField] private Button paginatorButton;
    [SerializeField] private TextMeshProUGUI paginatorValue;

    private List<ItemData> loot;
    private List<string> purchases;
    /// <summary>
    /// Starts at 1 before any content is built. After a fill it can be 0, when no loot was found,
    /// but then the paginator is hidden.
    /// </summary>
    private int pageCount = 1;

    private Vector3 position;
    /// <summary>
    /// Kept across refreshes and clamped in UpdateContent, so the shop stays on the same page when
    /// it reopens or changes.
    /// </summary>
    private int pageIndex;
    private InteractiveObject shopObject;
    private ShoppyBehaviour.UpgradeData upgradeData;

    /// <summary>
    /// Slot and paginator listeners exist only while this tab is enabled.
    /// </summary>
    private void OnEnable()
    {
        paginatorButton.onClick.AddListener(OnPaginatorButtonClickListener);

        for (int i = 0; i < slots.Count; ++i)
        {
            slots[i].OnItemPurchased += OnItemPurchasedListener;
        }
    }

    private void OnDisable()
    {
        paginatorButton.onClick.RemoveListener(OnPaginatorButtonClickListener);

        for (int i = 0; i < slots.Count; ++i)
        {
            slots[i].OnItemPurchased -= OnItemPurchasedListener;
        }
    }

    /// <summary>
    /// The data order is fixed: [0] the shop's InteractiveObject, [1] the upgrade table, [2] the
    /// purchase list. The casts throw on any other order.
    /// </summary>
    public void SetData(params object[] data)
    {
        shopObject = (InteractiveObject)data[0];
        position = shopObject.transform.position;

        var upgradeDataSet = (Dictionary<UpgradeType, ShoppyBehaviour.UpgradeData>)data[1];
        upgradeData = upgradeDataSet[UpgradeType.Shop];

        // The list is kept by reference, so names added on purchase land in the caller's list.
        purchases = (List<string>)data[2];
        UpdateContent();
    }

    public void UpdateContent()
    {
        // ShopSliderUI calls UpdateContent when it first activates its tabs in Awake, before
        // SetData, so this guard skips those calls.
        if (shopObject == null) return;

        // Generate loot
        loot = new List<ItemData>();
        
        // Each Shop_cnf row, keyed by level, holds a comma-separated list of item names in the
        // column named after this tab's type.
        for (int i = 1; i <= upgradeData.level; ++i)
        {
            var query = Query.Create("Shop_cnf", i.ToString("D"));
            var forSale = Configurations.FindValue<string>(query.Get(type.ToString()));
            if (string.IsNullOrEmpty(forSale)) continue;

            var items = forSale.Split(',');
            for (int j = 0; j < items.Length; ++j)
            {
                // Names missing from lootAsset are skipped, since a purchase loads the prefab from
                // it.
                if (!lootAsset.names.Contains(items[j]))
                {
                    Debug.LogWarningFormat("Asset dictionary does not contain asset {0} for shop loot table.", items[j]);
                    continue;
                }

                var itemName = items[j];
                query = Query.Create(string.Format("{0}_cnf", type), itemName);

                var entry = new ItemData();
                entry.minLevel = i;
                // Price comes from the type's own config row, e.g. Consumable_cnf. Stack and stock
                // default to 1; consumables read their stack from config and get a fixed stock of
                // 3.
                entry.price = Configurations.FindValue<int>(query.Get("price"));
                entry.stack = 1;
                entry.stock = 1;

                if (type == ItemType.Consumable)
                {
                    entry.stack = Configurations.FindValue<int>(query.Get("stack"));
                    entry.stock = 3;
                }

                if (type == ItemType.Equipment)
                {
                    var equipType = Utils.ParseEnum<EquipmentType>(
                        Configurations.FindValue<string>(query.Get("type")),
                        EquipmentType.Unknown);
                    var equipTier = Utils.ParseEnum<EquipmentTier>(
                        Configurations.FindValue<string>(query.Get("material")), 
                        EquipmentTier.UNKNOWN);
                    entry.idata = DataStore.Factory.CreateDummyItem(itemName, type, equipType);
                    // The tier's enum value becomes the first sort key.
                    entry.customOrder = (int)equipTier;
                }
                else
                {
                    entry.idata = DataStore.Factory.CreateDummyItem(itemName, type, EquipmentType.Unknown);
                }

                loot.Add(entry);
            }
        }

        // Sort keys in order: customOrder descending, then minLevel ascending when either item is
        // above the current shop level, then price descending, then item type, then name. For
        // example, two items of the same tier priced 30 and 20 list the 30 one first.
        loot.Sort((ItemData a, ItemData b) =>
        {
            // Make sure better equipment tiers are sorted last (Steel > Bronze)
            var cmp = b.customOrder.CompareTo(a.customOrder);

            // Any other bundles for the same parameters
            if (cmp == 0)
            {
                // Move non-unlocked items to the bottom
                if (a.minLevel > upgradeData.level ||
                    b.minLevel > upgradeData.level)
                {
                    cmp = a.minLevel.CompareTo(b.minLevel);
                }

                if (cmp == 0)
                {
                    cmp = b.price.CompareTo(a.price);
                }
                if (cmp == 0)
                {
                    cmp = a.idata.type.CompareTo(b.idata.type);
                }
                if (cmp == 0)
                {
                    cmp = a.idata.name.CompareTo(b.idata.name);
                }
            }
            return cmp;
        });

        // For example, 10 items in 4 slots give 3 pages, and 0 items give 0 pages with the
        // paginator hidden.
        pageCount = Mathf.CeilToInt(loot.Count / (float)slots.Count);

        if (pageCount > 1)
        {
            paginatorButton.gameObject.SetActive(true);
            paginatorValue.gameObject.SetActive(true);
            // Clamping keeps the saved page valid when the list gets shorter.
            pageIndex = Mathf.Clamp(pageIndex, 0, (pageCount - 1));
            paginatorValue.text = string.Format("{0:D}/{1:D}", pageIndex + 1, pageCount);
        }
        else
        {
            paginatorButton.gameObject.SetActive(false);
            paginatorValue.gameObject.SetActive(false);
        }

        FillSlots(pageIndex);
    }

    private void FillSlots(int pageIndex)
    {
        var numSlots = slots.Count;
        // Page index 1 with 4 slots starts at loot[4]. Slots past the end of the list are cleared
        // and hidden.
        int offset = pageIndex * numSlots;

        for (int i = 0; i < slots.Count; ++i)
        {
            var slot = slots[i];
            if (offset + i >= loot.Count)
            {
                slot.RemoveItem();
                slot.gameObject.SetActive(false);
            }
            else
            {
                var entry = loot[(offset + i)];
                // The listed price is per unit, so the slot shows the stack total, e.g. 15 × 3 =
                // 45.
                var price = entry.price * entry.stack;
                // Stock is the configured amount minus the purchases recorded under that name, so
                // it is recomputed from the shared list on every fill.
                var numPurchases = purchases.Count(n => n == entry.idata.name);
                var stock = entry.stock - numPurchases;
                // -1 marks an unlocked item, matching the slot's positive-value test for locked
                // items.
                var unlock_level = upgradeData.level < entry.minLevel ? entry.minLevel : -1;
                slot.SetItem(entry.idata, price, entry.stack, stock, unlock_level);
                slot.gameObject.SetActive(true); 
            }
        }
    }

    private void OnItemPurchasedListener(ShopInventorySlotUI source, string name, int count)
    {
        // The name is recorded here, while the slot lowers only its own stock. The next fill
        // derives stock from this list.
        purchases.Add(name);

        // Create item(s)
        var prefab = lootAsset.Load<GameObject>(name);
        for (int i = 0; i < count; ++i)
        {
            // The prefab is loaded once and instantiated count times, one per stack unit.
            CreatePurchasedItem(prefab);
        }

        MasterAudio.PlaySound3DAtVector3(AudioParameters.CashRegister, Camera.main.transform.position);
    }

    private void CreatePurchasedItem(GameObject prefab)
    {
        GameObject item;
        Dungeon.active.CreateItem(prefab, out item);
        // New items start at the shop's position.
        item.transform.position = position;

        // Adjust durability
        var equip = item.GetComponent<EquipBehaviour>();
        // Bought equipment, except rings, starts at full durability.
        if (equip != null && equip.equipmentType != EquipmentType.Ring)
        {
            equip.durability = equip.max_durability;
        }

        var itemObject = item.GetComponent<InteractiveObject>();

        // If not possible to add item to inventory, throw on the ground
        if (Dungeon.active.Inventory.AddToInventory(itemObject))
        {
            // Items the inventory accepts are also passed to ThrowToConsubar.
            Dungeon.active.ThrowToConsubar(itemObject);
        }
        else
        {
            Dungeon.active.ThrowToGround(itemObject, Dungeon.active.PlayerPosition);
        }
    }

    private void OnPaginatorButtonClickListener()
    {
        // Wraps back to the first page after the last one.
        pageIndex = (pageIndex + 1) % pageCount;
        paginatorValue.text = string.Format("{0:D}/{1:D}", pageIndex + 1, pageCount);
        FillSlots(pageIndex);
    }
}
