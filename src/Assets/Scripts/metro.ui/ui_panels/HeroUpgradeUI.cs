/*
 * Runs a shop panel where the hero buys stat and backpack upgrades with gems. Awake builds one
 * slot per button index and casts each index to an upgrade type, so the button, price and level
 * lists must follow the enum order. SetData supplies the upgrade table, and UpdateContent then
 * sets the caps, prices and gains and redraws the panel. A click checks the gem count, raises the
 * level, applies the upgrade, works out the next price and spends the gems. OnEnable and OnDisable
 * attach and detach the click and gem-change listeners.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeroUpgradeUI : MonoBehaviour, ShopContent
{
    [SerializeField]
    private List<TextMeshProUGUI> levels;
    [SerializeField]
    private List<TextMeshProUGUI> prices;
    [SerializeField]
    private List<Button> buttons;

    /// <summary>
    /// Set by SetData and changed in place here (level, max, price, value, type), so every change
    /// also lands in the caller's table.
    /// </summary>
    private Dictionary<DataStore2.UpgradeType, ShoppyBehaviour.UpgradeData> upgrades;

    [SerializeField]
    private Color priceEnabledColor;
    [SerializeField]
    private Color priceDisabledColor;

    private List<UpgradeSlot> slots = new List<UpgradeSlot>();

    /// <summary>
    /// Reads the three lists in parallel by index and skips, with a logged error, any index where
    /// one entry is missing.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < buttons.Count; ++i )
        {
            Button button = buttons[i];
            if (button == null)
            {
                Debug.LogErrorFormat("Empty button at index {0}!", i);
                continue;
            }

            TextMeshProUGUI price = prices[i];
            if (price == null)
            {
                Debug.LogErrorFormat("Empty price at index {0}!", i);
                continue;
            }

            TextMeshProUGUI level = levels[i];
            if (level == null)
            {
                Debug.LogErrorFormat("Empty level at index {0}!", i);
                continue;
            }

            slots.Add(new UpgradeSlot(button, (DataStore2.UpgradeType)i));
        }
    }

    private void OnEnable()
    {
        // The gem listener is attached only when a dungeon is active.
        if(Dungeon.active != null)
        Dungeon.active.Inventory.OnGemsChanged += OnGemsChangedListener;

        foreach(UpgradeSlot slot in slots)
        {
            slot.UpgradeButtonClick += UpgradeButtonClickListener;
        }
    }

    private void OnDisable()
    {
        if (Dungeon.active != null)
        Dungeon.active.Inventory.OnGemsChanged -= OnGemsChangedListener;

        foreach (UpgradeSlot slot in slots)
        {
            slot.UpgradeButtonClick -= UpgradeButtonClickListener;
        }
    }

    /// <summary>
    /// Removes the onClick listeners that each slot added to its button.
    /// </summary>
    private void OnDestroy()
    {
        foreach (UpgradeSlot slot in slots)
        {
            slot.UnregisterListeners();
        }
    }

    /// <summary>
    /// The price is first reset to 0, which the rest of this class reads as maxed or not for sale;
    /// the Shop type never gets a price. For example, at level 2 the key is "3", the price is read
    /// from the "Strength_price" entry at "3", and value is the config value at "3" minus the one
    /// at "2", such as 15 - 10 = 5.
    /// </summary>
    private void UpdateUpgradeData(DataStore2.UpgradeType type)
    {
        int level = upgrades[type].level;

        upgrades[type].price = 0;
        if (type != DataStore2.UpgradeType.Shop && level < upgrades[type].max)
        {
            string key = string.Format("{0:D}", level + 1);

            Query q = Query.Create("Upgrade_cnf", string.Format("{0}_price", type));
            upgrades[type].price = Configurations.FindValue<int>(q.Get(key));

            q = Query.Create("Upgrade_cnf", string.Format("{0}", type));
            int cur = Configurations.FindValue<int>(q.Get(key));
            int prev = Configurations.FindValue<int>(q.Get(string.Format("{0:D}", level)));
            upgrades[type].value = cur - prev;
        }
    }

    /// <summary>
    /// The local price holds the cost of the level being bought, because UpdateUpgradeData
    /// overwrites the stored price with the next level's price before the gems are spent.
    /// </summary>
    private void UpgradeButtonClickListener(UpgradeSlot slot, DataStore2.UpgradeType type)
    {
        ShoppyBehaviour.UpgradeData upgradeData = upgrades[type];
        int price = upgradeData.price;

        if (Dungeon.active.Inventory.gems >= price)
        {
            upgradeData.level += 1;

            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3(AudioParameters.CashRegister, Camera.main.transform.position);

            // Backpack adds one unit of capacity instead of an attribute modifier, and
            // UpdateContent gives it no attribute type.
            if (type == DataStore2.UpgradeType.Backpack)
            {
                Dungeon.active.Inventory.IncreaseCapacity(1);
            }
            else
            {
                AttributeModifier modifier = new AttributeModifier();
                modifier.type = upgradeData.type;
                modifier.value = upgradeData.value;

                // With no character, the modifier is dropped, but the level and gems still change.
                Character character = Dungeon.active.Character;
                if (character != null)
                    character.AddLevelUpAttribute(modifier);
            }

            UpdateUpgradeData(type);
            Dungeon.active.Inventory.UseGems(price);
        }
        else
        {
            // With too few gems, only the popup is shown and nothing else changes.
            UIManager.Show(WindowType.PopupDialog, ScriptLocalization.extra.could_not_buy_item, ScriptLocalization.terms.ok);
        }
    }

    /// <summary>
    /// Redraws every slot; a price of 0 or less shows "MAX" and hides the button and price.
    /// </summary>
    private void OnGemsChangedListener(int gems)
    {
        for (int index = 0; index < slots.Count; ++index)
        {
            DataStore2.UpgradeType type = (DataStore2.UpgradeType)index;
            ShoppyBehaviour.UpgradeData data = upgrades[type];

            if (data.price <= 0)
            {
                levels[index].text = "MAX";
                buttons[index].gameObject.SetActive(false);
                prices[index].gameObject.SetActive(false);
            }
            else
            {
                levels[index].text = string.Format("{0:D}/{1:D}", data.level, data.max);

                // For example, with 40 gems and a price of 50, the button turns non-interactable
                // and the price outline uses the disabled colour.
                bool enable = gems >= data.price;
                buttons[index].interactable = enable;
                prices[index].outlineColor = enable ? priceEnabledColor : priceDisabledColor;
                prices[index].text = string.Format("{0:D}", data.price);
            }
        }
    }

    /// <summary>
    /// Only the second argument is used, and it must be the upgrade dictionary or the cast throws.
    /// </summary>
    public void SetData(params object[] data)
    {
        upgrades = (Dictionary<DataStore2.UpgradeType, ShoppyBehaviour.UpgradeData>)data[1];
    }

    /// <summary>
    /// Does nothing until SetData has run. The caps must be set before UpdateUpgradeData, which
    /// compares the level against max.
    /// </summary>
    public void UpdateContent()
    {
        if (upgrades == null)
        {
            return;
        }

        upgrades[DataStore2.UpgradeType.Strength].max = 10;
        upgrades[DataStore2.UpgradeType.Power].max = 10;
        upgrades[DataStore2.UpgradeType.Health].max = 10;
        upgrades[DataStore2.UpgradeType.Speed].max = 4;
        upgrades[DataStore2.UpgradeType.Backpack].max = 3;

        UpdateUpgradeData(DataStore2.UpgradeType.Strength);
        UpdateUpgradeData(DataStore2.UpgradeType.Power);
        UpdateUpgradeData(DataStore2.UpgradeType.Health);
        UpdateUpgradeData(DataStore2.UpgradeType.Speed);
        UpdateUpgradeData(DataStore2.UpgradeType.Backpack);

        upgrades[DataStore2.UpgradeType.Strength].type = Attributes.Type.Strength;
        upgrades[DataStore2.UpgradeType.Power].type = Attributes.Type.Power;
        upgrades[DataStore2.UpgradeType.Health].type = Attributes.Type.Health;
        upgrades[DataStore2.UpgradeType.Speed].type = Attributes.Type.Speed;

        // Unlike OnEnable, this expects Dungeon.active to be non-null.
        OnGemsChangedListener(Dungeon.active.Inventory.gems);
    }

    /// <summary>
    /// Wraps one button and forwards its clicks together with the upgrade type it stands for.
    /// </summary>
    private class UpgradeSlot
    {
        private Button button;
        private DataStore2.UpgradeType type;
        
        public System.Action<UpgradeSlot, DataStore2.UpgradeType> UpgradeButtonClick;

        public UpgradeSlot(Button button, DataStore2.UpgradeType type)
        {
            this.button = button;
            if(this.button == null)
            {
                Debug.LogError("No button given!");
            }
            else {
                button.onClick.AddListener(OnButtonClickListener);
            }

            this.type = type;
        }

        private void OnButtonClickListener()
        {
            // The check is needed because the panel has no subscriber attached while it is
            // disabled.
            if (UpgradeButtonClick != null)
            {
                UpgradeButtonClick(this, type);
            }
        }

        public void UnregisterListeners()
        {
            if (button != null)
            {
                button.onClick.RemoveListener(OnButtonClickListener);
            }
        }
    }
}
