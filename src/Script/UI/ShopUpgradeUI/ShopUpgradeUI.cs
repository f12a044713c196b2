/*
 * Drives the shop upgrade tab: it shows the shop's upgrade level, the price of the next level, its
 * elevator fee discount and icons of the items that level adds. SetData takes the Shop entry from
 * the upgrade dictionary. UpdateContent then reads the next level's price from the Shop_cnf config
 * and refreshes the view. Gold changes, upgrade purchases and button clicks all feed back through
 * OnGoldChangedListener, which enables or disables buttons by price. A price of zero or less is
 * treated as max level, and the panel then switches to selling one gem for 75 gold.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using DataStore2;
using I2.Loc;

public class ShopUpgradeUI : MonoBehaviour, ShopContent
{
    /// <summary>
    /// Because this is a struct, List.Find returns a default value with a null name when nothing
    /// matches, and OnItemClickListener relies on that.
    /// </summary>
    private struct ItemData
    {
        public string name;
        public ItemType type;
    }

    [SerializeField] Image item1;
    [SerializeField] Image item2;
    [SerializeField] Image item3;

    [SerializeField] List<Image> levels;

    [SerializeField] Button item1Button;
    [SerializeField] Button item2Button;
    [SerializeField] Button item3Button;
    [SerializeField] Button upgradeButton;
    [SerializeField] Button tailPurchaseButton;

    [SerializeField] TextMeshProUGUI level;
    [SerializeField] TextMeshProUGUI elevatorFee;
    [SerializeField] TextMeshProUGUI upgradePrice;
    [SerializeField] TextMeshProUGUI tailPrice;
    [SerializeField] GameObject elevatorPanel;
    [SerializeField] GameObject tailPanel;

    [SerializeField] GameObject itemPopupContentWeapon;
    [SerializeField] GameObject itemPopupContentEquipment;
    [SerializeField] GameObject itemPopupContentMaterial;
    [SerializeField] GameObject itemPopupContentRune;
    [SerializeField] GameObject itemPopupContentConsumable;

    [SerializeField] Color disabledColor;
    [SerializeField] Color enabledUpgradeColor;
    [SerializeField] Color enabledTailColor;

    InteractiveObject obj;
    ShoppyBehaviour.UpgradeData upgradeData;
    List<ItemData> upgradeItems;

    void Awake()
    {
        // The Shop_cnf record must be loaded before UpdateContent and OnUpdateContent query it.
        Configurations.LoadRecord("Shop_cnf");
    }

    void OnEnable()
    {
        // Without an active dungeon at enable time, gold changes are not tracked until the panel
        // is enabled again.
        if (Dungeon.active != null)
        {
            Dungeon.active.Inventory.OnGoldChanged += OnGoldChangedListener;
        }

        upgradeButton.onClick.AddListener(UpgradeButtonClickListener);
        tailPurchaseButton.onClick.AddListener(OnTailPurchaseButtonClickListener);
        item1Button.onClick.AddListener(OnItem1ClickListener);
        item2Button.onClick.AddListener(OnItem2ClickListener);
        item3Button.onClick.AddListener(OnItem3ClickListener);
    }

    /// <summary>
    /// This mirrors OnEnable exactly, so enabling the panel again does not stack duplicate
    /// listeners.
    /// </summary>
    void OnDisable()
    {
        if (Dungeon.active != null)
        {
            Dungeon.active.Inventory.OnGoldChanged -= OnGoldChangedListener;
        }

        upgradeButton.onClick.RemoveListener(UpgradeButtonClickListener);
        tailPurchaseButton.onClick.RemoveListener(OnTailPurchaseButtonClickListener);
        item1Button.onClick.RemoveListener(OnItem1ClickListener);
        item2Button.onClick.RemoveListener(OnItem2ClickListener);
        item3Button.onClick.RemoveListener(OnItem3ClickListener);
    }

    public void SetData(params object[] data)
    {
        obj = (InteractiveObject)data[0];

        // data[1] must be keyed by UpgradeType; the dictionary indexer throws if there is no Shop
        // entry.
        var upgrades = (Dictionary<UpgradeType, ShoppyBehaviour.UpgradeData>)data[1];
        this.upgradeData = upgrades[UpgradeType.Shop];
        // A max of 10 matches the level < 10 check in OnUpdateContent.
        this.upgradeData.max = 10;

        UpdateContent();
    }

    public void UpdateContent()
    {
        if (upgradeData == null)
        {
            return;
        }

        // Config rows are keyed by the next level as an integer string, so level 3 reads row "4".
        Query query = Query.Create("Shop_cnf", string.Format("{0:D}", upgradeData.level + 1));
        upgradeData.price = Configurations.FindValue<int>(query.Get("price"));

        // Calling the listener directly with the current gold sets the labels and buttons without
        // waiting for a gold change event.
        OnGoldChangedListener(Dungeon.active.Inventory.gold);
        OnUpdateContent();
    }

    void UpgradeButtonClickListener()
    {
        // Level, sound and save change only when UseGold reports success. UpdateContent then loads
        // the price of the new next level.
        if (Dungeon.active.Inventory.UseGold(upgradeData.price))
        {
            upgradeData.level++;
            MasterAudio.PlaySound3DAtVector3(AudioParameters.CashRegister, Camera.main.transform.position);

            if (GameState.UseBackend)
            {
                GameState.SaveGameState();
            }

            UpdateContent();
        }
        else
        {
            UIManager.Show(WindowType.PopupDialog, ScriptLocalization.extra.could_not_buy_item, ScriptLocalization.terms.ok);
        }
    }

    void OnTailPurchaseButtonClickListener()
    {
        // The tail purchase uses a fixed price of one gem for 75 gold, the same value shown in
        // OnGoldChangedListener.
        int price = 75;

        if (Dungeon.active.Inventory.UseGold(price))
        {
            MasterAudio.PlaySound3DAtVector3(AudioParameters.CashRegister, Camera.main.transform.position);
            Dungeon.active.Inventory.AddGems(null, 1);
        }
    }

    void OnGoldChangedListener(int gold)
    {
        if (upgradeData.price <= 0) // max level already
        {
            level.text = ScriptLocalization.terms.max;
            elevatorPanel.gameObject.SetActive(false);
            tailPanel.gameObject.SetActive(true);

            upgradePrice.text = string.Empty;
            upgradeButton.interactable = false;

            int tailPrice = 75;
            // With 74 gold, the price is drawn in disabledColor and the purchase button is turned
            // off.
            bool canUpgrade = tailPrice <= gold;

            this.tailPrice.text = string.Format("{0:D}", tailPrice);
            this.tailPrice.outlineColor = canUpgrade ? enabledTailColor : disabledColor;
            tailPurchaseButton.interactable = canUpgrade;
        }
        else
        {
            // Shows, for example, "3/10".
            level.text = string.Format("{0:D}/{1:D}", upgradeData.level, upgradeData.max);
            elevatorPanel.gameObject.SetActive(true);
            tailPanel.gameObject.SetActive(false);

            // Affordability is re-evaluated on every gold change, so the button follows the
            // player's balance.
            bool canUpgrade = gold >= upgradeData.price;

            upgradePrice.text = string.Format("{0:D}", upgradeData.price);
            upgradePrice.outlineColor = canUpgrade ? enabledUpgradeColor : disabledColor;
            upgradeButton.interactable = canUpgrade;
        }
    }

    void OnUpdateContent()
    {
        for (int i = 0; i < levels.Count; i++)
        {
            var level = levels[i];

            if (level == null)
            {
                Debug.LogError("Null level label found!");
                continue;
            }

            // Level pips are lit up to the current level; at level 3, indices 0 to 2 are enabled.
            level.enabled = (i + 1) <= upgradeData.level;
        }

        if (upgradeData.level < 10)
        {
            // The fee is 5% per level, so level 3 gives 0.05 * 3 * 100, which rounds to 15 and
            // shows "-15%". Rounding absorbs float error in the product.
            int fee = Mathf.RoundToInt(0.05f * upgradeData.level * 100f); // xx%
            elevatorFee.text = string.Format("-{0:D}% {1}", fee, ScriptLocalization.phrases.elevator_fee);

            // At max level, the item icons keep whatever they last showed.
            if (upgradeData.price > 0)
            {
                // Collects the items the next level adds from three config columns named after
                // ItemType. Each column is a comma-separated list of names, and empty columns are
                // skipped.
                this.upgradeItems = new List<ItemData>(3);

                Query query = Query.Create("Shop_cnf", string.Format("{0:D}", upgradeData.level + 1));
                ItemType[] types = new ItemType[] { ItemType.Equipment, ItemType.Consumable, ItemType.Rune };

                for (int i = 0; i < types.Length; i++)
                {
                    string forSale = Configurations.FindValue<string>(query.Get(types[i].ToString()));

                    if (string.IsNullOrEmpty(forSale))
                    {
                        continue;
                    }

                    string[] itemNames = forSale.Split(',');

                    for (int n = 0; n < itemNames.Length; n++)
                    {
                        this.upgradeItems.Add(new ItemData()
                        {
                            name = itemNames[n],
                            type = types[i]
                        });
                    }
                }

                // Only the first three collected items get icons; slots beyond the count are
                // hidden and their sprite cleared.
                item1.enabled = this.upgradeItems.Count >= 1;
                item2.enabled = this.upgradeItems.Count >= 2;
                item3.enabled = this.upgradeItems.Count >= 3;

                item1.sprite = this.upgradeItems.Count >= 1 ? Utils.LoadSprite(UIUtils.GetIconName(this.upgradeItems[0].name)) : null;
                item2.sprite = this.upgradeItems.Count >= 2 ? Utils.LoadSprite(UIUtils.GetIconName(this.upgradeItems[1].name)) : null;
                item3.sprite = this.upgradeItems.Count >= 3 ? Utils.LoadSprite(UIUtils.GetIconName(this.upgradeItems[2].name)) : null;
            }
        }
        else
        {
            elevatorPanel.gameObject.SetActive(false);
        }
    }

    void OnItem1ClickListener()
    {
        this.OnItemClickListener(GetItemName(1));
    }

    void OnItem2ClickListener()
    {
        this.OnItemClickListener(GetItemName(2));
    }

    void OnItem3ClickListener()
    {
        this.OnItemClickListener(GetItemName(3));
    }

    /// <summary>
    /// The click handlers identify an item by its icon's sprite name, which OnItemClickListener
    /// matches back through UIUtils.GetIconName.
    /// </summary>
    string GetItemName(int index)
    {
        if (index == 1)
        {
            return item1.sprite.name;
        }
        else if (index == 2)
        {
            return item2.sprite.name;
        }
        else if (index == 3)
        {
            return item3.sprite.name;
        }

        return null;
    }

    void OnItemClickListener(string name)
    {
        var item = this.upgradeItems.Find(i => UIUtils.GetIconName(i.name) == name);

        // An empty name means Find matched nothing.
        if (string.IsNullOrEmpty(item.name))
        {
            return;
        }

        // The item's details come from the "<type>_cnf" table row named after the item, for
        // example "Equipment_cnf". Only equipment reads its "type" column, falling back to
        // EquipmentType.Unknown.
        Query query = Query.Create(string.Format("{0}_cnf", item.type), item.name);
        EquipmentType equipType = EquipmentType.Unknown;

        IItemData dummyItem = null;

        if (item.type == ItemType.Equipment)
        {
            equipType = Utils.ParseEnum<EquipmentType>(Configurations.FindValue<string>(query.Get("type")), EquipmentType.Unknown);
            dummyItem = DataStore.Factory.CreateDummyItem(item.name, item.type, equipType);
        }
        else
        {
            dummyItem = DataStore.Factory.CreateDummyItem(item.name, item.type, EquipmentType.Unknown);
        }

        GameObject popup = null;

        // The popup content prefab is picked by item type, and weapons get their own content
        // separate from other equipment.
        switch (dummyItem.type)
        {
            case ItemType.Equipment:
                {
                    if (equipType == EquipmentType.Weapon)
                    {
                        popup = itemPopupContentWeapon;
                    }
                    else
                    {
                        popup = itemPopupContentEquipment;
                    }
                }
                break;

            case ItemType.Material: popup = itemPopupContentMaterial; break;
            case ItemType.Rune: popup = itemPopupContentRune; break;
            case ItemType.Consumable: popup = itemPopupContentConsumable; break;

            default:
                {
                    Debug.LogError("No popup content for type: " + dummyItem.type);
                }
                break;
        }

        if (popup != null)
        {
            // The chosen content prefab and the dummy item are passed to a generic popup window.
            UIManager.Show(WindowType.Popup, popup, null, dummyItem);
        }
    }

}
