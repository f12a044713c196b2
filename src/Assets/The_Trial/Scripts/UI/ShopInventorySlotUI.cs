/*
 * One shop slot: it shows an item's icon, name, up to two stat values, price and stock state, and
 * turns a buy click into a purchase event. The owning list calls SetItem with the item, total
 * price, stack size, remaining stock and unlock level. SetItem reads the item's stats from
 * configuration rows and then refreshes the buy button. The button is also refreshed whenever the
 * inventory's gold changes, through a subscription made in Awake and removed in OnDestroy. A
 * purchase lowers the local stock, raises OnItemPurchased and spends the gold; the purchased item
 * itself is created by whoever handles the event.
 */
using DataStore2;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopInventorySlotUI : MonoBehaviour
{
    /// <summary>
    /// Values are sprite indices in propertyImage1's MultiSpriteImage, so their order must match
    /// the sprite list.
    /// </summary>
    private enum Icon
    {
        Damage,
        Armor,
        Block
    }

    /// <summary>
    /// Sprite indices for propertyImage2; order must match that image's sprites.
    /// </summary>
    private enum Property2
    {
        Durability,
        Mana,
    }

    /// <summary>
    /// Sprite indices for stockImage.
    /// </summary>
    private enum Stock
    {
        Normal,
        OutOfStock,
    }

    /// <summary>
    /// Arguments are the slot, the item's name and the stack count to hand out.
    /// </summary>
    public event Action<ShopInventorySlotUI, string, int> OnItemPurchased;

    [SerializeField] public Button itemButton;
    [SerializeField] public Button buyButton;

    public Image item;
    public TextMeshProUGUI name;

    public MultiSpriteImage propertyImage1;
    public TextMeshProUGUI propertyValue1;

    public MultiSpriteImage propertyImage2;
    public TextMeshProUGUI propertyValue2;

    public TextMeshProUGUI priceText;

    public TextMeshProUGUI description;

    public MultiSpriteImage stockImage;


    [SerializeField] private GameObject itemPopupContentWeapon;
    [SerializeField] private GameObject itemPopupContentEquipment;
    [SerializeField] private GameObject itemPopupContentMaterial;
    [SerializeField] private GameObject itemPopupContentRune;
    [SerializeField] private GameObject itemPopupContentConsumable;

    [SerializeField] private Color priceEnabledColor;
    [SerializeField] private Color priceDisabledColor;
    [SerializeField] private TextMeshProUGUI outOfStock;

    public IItemData idata { get; private set; }
    private int price;
    private int stack;
    private int stock;
    /// <summary>
    /// A positive value means the item is locked until that shop level; ShopInventoryUI passes -1
    /// for unlocked items.
    /// </summary>
    private int unlock_level;

    private void Awake()
    {
        // Without an active dungeon there is no gold subscription, and the button is refreshed
        // only by SetItem.
        if (Dungeon.active != null)
        {
            Dungeon.active.Inventory.OnGoldChanged += UpdateBuyButton;
        }

        itemButton.onClick.AddListener(OnItemButtonClickListener);
        buyButton.onClick.AddListener(OnBuyButtonClickListener);
    }

    private void OnDestroy()
    {
        if (Dungeon.active != null)
        {
            Dungeon.active.Inventory.OnGoldChanged -= UpdateBuyButton;
        }
        if (itemButton)
        {
            itemButton.onClick.RemoveListener(OnItemButtonClickListener);
        }
        if (buyButton)
        {
            buyButton.onClick.RemoveListener(OnBuyButtonClickListener);
        }
    }

    public void SetItem(IItemData idata, int price, int stack, int stock, int unlock_level)
    {
        // Cleared first because some branches below never set these, and text from the previous
        // item would otherwise remain.
        propertyValue1.text = string.Empty;
        description.text = string.Empty;

        this.idata = idata;
        this.price = price;
        this.stack = stack;
        this.stock = stock;
        this.unlock_level = unlock_level;

        var query = Query.Create(idata);

        string displayName = string.Empty;
        // Strips a fixed fragment from the asset name to get the key used for consumable and rune
        // localization.
        string i18nKey = idata.name.Replace("__setA_001_geo_pre", string.Empty);

        if (idata.type == ItemType.Equipment)
        {
            // The equipment name is built from the configured material and type in lower case,
            // e.g. "gear/steel_sword".
            var typekey = Configurations.FindValue<string>(query.Get("name")).ToLower();
            var metalkey = Configurations.FindValue<string>(query.Get("material")).ToLower();
            displayName = I2.Loc.ScriptLocalization.Get(string.Format("gear/{0}_{1}", metalkey, typekey));

            // Further stats come from the item's Damage_cnf row. Every equipment type shows
            // durability in the second stat slot.
            query = Query.Create("Damage_cnf", idata);
            var dura = Configurations.FindValue<int>(query.Get("dura"));
            propertyImage2.SelectedSprite = (int)Property2.Durability;
            propertyValue2.text = string.Format("{0:D}", dura);

            if (idata.equipmentType == EquipmentType.Weapon)
            {
                // The base damage dice string is parsed and shown as a min-max range.
                var dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 0);
                int minDmg, maxDmg;
                Dice.GetMinMax(dice, out minDmg, out maxDmg);
                propertyImage1.SelectedSprite = (int)Icon.Damage;
                propertyValue1.text = string.Format("{0:D}-{1:D}\n", minDmg, maxDmg);
            }
            else if (idata.equipmentType == EquipmentType.Armor || idata.equipmentType == EquipmentType.Helmet)
            {
                var arm = Configurations.FindValue<int>(query.Get("base"));
                propertyImage1.SelectedSprite = (int)Icon.Armor;
                propertyValue1.text = string.Format("{0:D}", arm);
            }
            else if (idata.equipmentType == EquipmentType.Shield)
            {
                var chance = Configurations.FindValue<int>(query.Get("chance"));
                propertyImage1.SelectedSprite = (int)Icon.Block;
                propertyValue1.text = string.Format("{0:D}%", chance);
            }
        }
        else if (idata.type == ItemType.Consumable)
        {
            // Consumables show only the name and a short description, so the other stat icons and
            // the second value are hidden.
            propertyImage1.gameObject.SetActive(false);
            propertyValue2.gameObject.SetActive(false);
            propertyImage2.gameObject.SetActive(false);

            displayName = I2.Loc.ScriptLocalization.Get(string.Format("consumables/{0}_name", i18nKey));
            description.text = I2.Loc.ScriptLocalization.Get(string.Format("consumables/{0}_srt_description", i18nKey));
        }
        else if (idata.type == ItemType.Rune)
        {
            // Runes show their damage range from the Rune_cnf row in the first slot and their mana
            // cost in the second.
            query = Query.Create("Rune_cnf", idata);
            var mana = Configurations.FindValue<int>(query.Get("mana"));
            var dice = Dice.Parse(Configurations.FindValue<string>(query.Get("base")), 0);
            int minDmg, maxDmg;
            Dice.GetMinMax(dice, out minDmg, out maxDmg);
            propertyImage1.SelectedSprite = (int)Icon.Damage;
            propertyValue1.text = string.Format("{0:D}-{1:D}\n", minDmg, maxDmg);
            propertyImage2.SelectedSprite = (int)Property2.Mana;
            propertyValue2.text = string.Format("{0:D}", mana);

            displayName = I2.Loc.ScriptLocalization.Get(string.Format("runes/{0}_name", i18nKey));
        }
        else
        {
            Debug.LogError("Unknown type in shop!");
        }

        // Stacks above one get a count prefix, e.g. "3x Potion".
        name.text = this.stack > 1 ? string.Format("{0:D}x {1}", this.stack, displayName) : displayName;
        item.sprite = Utils.LoadSprite(UIUtils.GetIconName(idata));

        // Uses the current gold so the button state is right immediately, without waiting for a
        // gold change.
        UpdateBuyButton(Dungeon.active.Inventory.gold);
    }

    public void RemoveItem()
    {
        // Only the item reference is cleared; price, stock and the labels keep their old values
        // while the slot is hidden.
        idata = null;
    }

    private void OnItemButtonClickListener()
    {
        GameObject popupContent = null;

        // Weapons get their own popup and all other equipment shares one. A type with no popup
        // logs an error and opens nothing.
        switch (idata.type)
        {
            case ItemType.Equipment:
                if (idata.equipmentType == EquipmentType.Weapon)
                {
                    popupContent = itemPopupContentWeapon;
                }
                else
                {
                    popupContent = itemPopupContentEquipment;
                }
                break;
            case ItemType.Material:
                popupContent = itemPopupContentMaterial;
                break;
            case ItemType.Rune:
                popupContent = itemPopupContentRune;
                break;
            case ItemType.Consumable:
                popupContent = itemPopupContentConsumable;
                break;
            default:
                Debug.LogError("No popup content for type: " + idata.type);
                break;
        }

        if (popupContent != null)
        {
            UIManager.Show(WindowType.Popup, popupContent, null, idata);
        }
    }

    private void OnBuyButtonClickListener()
    {
        BuyItem();
    }

    /// <summary>
    /// Three states, checked in order: sold out when stock is 0, locked when unlock_level is
    /// positive, otherwise for sale. A locked item keeps the button enabled but not interactable,
    /// with the price hidden. For sale, e.g. price 50 with 40 gold, gives the disabled outline
    /// colour and a button that can't be clicked.
    /// </summary>
    private void UpdateBuyButton(int gold)
    {
        if (stock == 0)
        {
            priceText.gameObject.SetActive(false);
            stockImage.SelectedSprite = (int)Stock.OutOfStock;
            outOfStock.enabled = true;
            buyButton.enabled = false;
            buyButton.interactable = false;
        }
        else if (unlock_level > 0)
        {
            priceText.gameObject.SetActive(false);
            outOfStock.enabled = false;
            buyButton.enabled = true;
            buyButton.interactable = false;
        }
        else
        {
            bool affordable = price <= gold;
            priceText.gameObject.SetActive(true);
            priceText.text = string.Format("{0:D}", price);
            priceText.outlineColor = affordable
                ? priceEnabledColor
                : priceDisabledColor;
            stockImage.SelectedSprite = (int)Stock.Normal;
            outOfStock.enabled = false;
            buyButton.enabled = true;
            buyButton.interactable = affordable;
        }
    }

    private void BuyItem()
    {
        // Buying is refused when gold is short. Otherwise stock drops before the event and the
        // gold spend, so any button refresh after this point sees the reduced stock.
        if (Dungeon.active.Inventory.gold < price) return;
        --stock;

        // Inform the parent about purchases
        if (OnItemPurchased != null) OnItemPurchased(this, idata.name, stack);
        Dungeon.active.Inventory.UseGold(price);
    }
}
