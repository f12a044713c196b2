/*
 * Shows an item's details, filled from the parent UIPanel's Data[0], which is either item data or
 * an InteractiveObject that is first converted into dummy item data. UpdateDescription builds a
 * configuration Query for the item and branches on item type. Runes show damage or healing, mana
 * cost and cooldown. Weapons, armor, helmets and shields show their stats and durability, and
 * rings show a modifier description. Consumables and materials show only a name and description.
 * The small enums give the sprite indices chosen on the MultiSpriteImage icons, and all text goes
 * into the serialized Labels fields.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text;
using DataStore2;
using JetBrains.Annotations;

public class ItemInfoPopupUI : MonoBehaviour
{
    /// <summary>
    /// Ordinals are sprite indices for the row 1 icon; Property2 and Property3 do the same for rows
    /// 2 and 3.
    /// </summary>
    private enum Property1
    {
        Damage,
        Armor,
        BlockChance,
        Healing
    }

    private enum Property2
    {
        Crit,
        Durability,
        Mana
    }

    private enum Property3
    {
        Durability,
        Cooldown
    }

    /// <summary>
    /// Ordinals index the damage-type icon sprites; GetDamageProperty picks one from a DamageType.
    /// </summary>
    private enum DamageIcon
    {
        Fire,
        Ice,
        Poison,
        Shock
    }

    /// <summary>
    /// Sprite indices for the bonus icon next to row 1: Strenght for weapons, Power for runes.
    /// </summary>
    private enum PropertyElemental1
    {
        None,
        Strenght,
        Power
    }

    private UIPanel uiPanel;

    [SerializeField]
    private Labels labels;

    /// <summary>
    /// Outline colors for the weapon bonus value, chosen by element; defaultColor covers any other
    /// element.
    /// </summary>
    [SerializeField]
    private Color defaultColor;
    [SerializeField]
    private Color fireColor;
    [SerializeField]
    private Color poisonColor;
    [SerializeField]
    private Color iceColor;
    [SerializeField]
    private Color lightningColor;

    /// <summary>
    /// Set only when Data[0] is not item data.
    /// </summary>
    private InteractiveObject obj;

    void Awake()
    {
        if(labels == null)
        {
            Debug.LogError("No labels assigned!");
        }
    }

    void Start()
    {
        uiPanel = transform.parent.GetComponent<UIPanel>();

        object[] data = uiPanel.Data;

        // The as cast gives null for any other type, which sends control to the InteractiveObject
        // branch.
        IItemData itemData = data[0] as IItemData;
        if (itemData != null)
        {
            UpdateDescription(itemData);
        } else
        {
            obj = data[0] as InteractiveObject;
            if (obj == null)
            {
                Debug.LogError("No item set");
            }
            
            UpdateDescription(obj);
        }
    }

    [ContractAnnotation("obj:null => halt")]
    private void UpdateDescription([NotNull]InteractiveObject obj)
    {
        // Converts the object to item data so both kinds of input share one display path.
        UpdateDescription(DataStore.Factory.CreateDummyItem(obj));
    }

    private void UpdateDescription([NotNull]IItemData idata)
    {
        Query dbQuery = Query.Create(idata);

        // The suffix is stripped from the name before it is used in the rune, gear-description and
        // consumable localization keys.
        string objectName = idata.name.Replace("__setA_001_geo_pre", string.Empty);
        string name = string.Empty;
        string description = string.Empty;

        // Rune rows: row 1 shows damage or healing, row 2 mana cost and row 3 cooldown.
        if (idata.type == ItemType.Rune)
        {
            name = ScriptLocalization.Get(string.Format("runes/{0}_name", objectName));
            description = ScriptLocalization.Get(string.Format("runes/{0}_description", objectName));

            //Base value
            Dice dice = Dice.Parse(Configurations.FindValue<string>(dbQuery.Get("base")));
            int min, max;
            // Turns the base dice from configuration into a displayed range, for example "3-12".
            Dice.GetMinMax(dice, out min, out max);

            //Get extra base spell value from power modifier
            int extraBase = 0;
            // The bonus shows the active character's power, or +0 when there is no character or
            // attributes.
            Character character = Dungeon.active.Character;
            if (character != null)
            {
                Attributes attr = character.GetAttributes();
                if (attr != null)
                {
                    extraBase = attr.power;
                }
            }
            name = string.Format("{0}", name);

            int manaCost = Configurations.FindValue<int>(dbQuery.Get("mana"));
            float manaTimer = Configurations.FindValue<float>(dbQuery.Get("cooldown"));

            // Any rune whose name contains "heal" in any casing is shown as healing, with the same
            // range.
            if (idata.name.ToLower().Contains("heal"))
            {
                labels.propertyText1.text = ScriptLocalization.terms.healing;
                labels.propertyValue1.text = string.Format("{0:D}-{1:D}\n", min, max);
                labels.propertyInfo1.HintKey = "rune_healing_explanation";
                labels.propertyIcon1.SelectedSprite = (int)Property1.Healing;
            } else
            {
                labels.propertyText1.text = ScriptLocalization.terms.damage;
                labels.propertyValue1.text = string.Format("{0:D}-{1:D}\n", min, max);
                labels.propertyInfo1.HintKey = "rune_damage_explanation";
                labels.propertyIcon1.SelectedSprite = (int)Property1.Damage;
            }

            labels.propertyElementalLabel1.text = ScriptLocalization.terms.bonus;
            labels.propertyElementalIcon1.SelectedSprite = (int)PropertyElemental1.Power;
            labels.propertyElementalValue1.text = string.Format("+{0:D}", extraBase);

            labels.propertyText2.text = ScriptLocalization.phrases.mana_cost;
            labels.propertyValue2.text = string.Format("{0:D}", manaCost);
            labels.propertyInfo2.HintKey = "rune_mana_cost_explanation";
            labels.propertyIcon2.SelectedSprite = (int)Property2.Mana;

            labels.propertyText3.text = ScriptLocalization.terms.cooldown;
            // F0 rounds the cooldown to a whole number, so 2.6 shows as "3".
            labels.propertyValue3.text = string.Format("{0:F0}", manaTimer);
            labels.propertyInfo3.HintKey = "rune_cooldown_explanation";
            labels.propertyIcon3.SelectedSprite = (int)Property3.Cooldown;

            
            labels.damageTypeInfo.HintKey = "rune_elemental_explanation";
            // No elemental icon is shown for Physical or Poisoned.
            if (idata.elementalType == DamageType.Physical || idata.elementalType == DamageType.Poisoned)
            {
                labels.damageTypeIcon.enabled = false;
            } else
            {
                labels.damageTypeIcon.enabled = true;
                labels.damageTypeIcon.SelectedSprite = (int)GetDamageProperty(idata.elementalType);
            }
        }
        else if (idata.type == ItemType.Equipment)
        {
            // Both values are lowercased, so material "Iron" and name "Sword" give the key
            // "gear/iron_sword".
            string objectEquipmentType = Configurations.FindValue<string>(dbQuery.Get("name")).ToLower();
            string objectMaterial = Configurations.FindValue<string>(dbQuery.Get("material")).ToLower();

            name = ScriptLocalization.Get(string.Format("gear/{0}_{1}", objectMaterial, objectEquipmentType));
            description = ScriptLocalization.Get(string.Format("gear/{0}_description", objectName));
            // From here every query reads the "Damage_cnf" table, not the one made from the item
            // alone.
            dbQuery = Query.Create("Damage_cnf", idata);

            int durabilityMax = Configurations.FindValue<int>(dbQuery.Get("dura"));
            int durabilityCur = idata.durability;

            // A negative durability is shown as full: with a maximum of 40, -1 shows "40/40".
            if(durabilityCur < 0)
            {
                durabilityCur = durabilityMax;
            }

            if (idata.equipmentType == EquipmentType.Weapon)
            {
                Dice damageDice = Dice.Parse(Configurations.FindValue<string>(dbQuery.Get("base")));
                int minDamage, maxDamage;
                Dice.GetMinMax(damageDice, out minDamage, out maxDamage);

                int damageMod = 0;
                Color damageModColor = defaultColor;
                // The element sets a base bonus of 2, 4, 6 or 8 and its outline color; other
                // elements keep 0 and defaultColor.
                switch (idata.elementalType)
                {
                    case DamageType.Fire:
                        damageMod = 2;
                        damageModColor = fireColor;
                        break;
                    case DamageType.Poison:
                        damageMod = 4;
                        damageModColor = poisonColor;
                        break;
                    case DamageType.Ice:
                        damageMod = 6;
                        damageModColor = iceColor;
                        break;
                    case DamageType.Shock:
                        damageMod = 8;
                        damageModColor = lightningColor;
                        break;
                }

                int critMod = Configurations.FindValue<int>(dbQuery.Get("chance"));

                Character character = Dungeon.active.Character;
                if (character != null)
                {
                    Attributes attr = character.GetAttributes();
                    if (attr != null)
                    {
                        // Strength is added to the element bonus, so Ice with strength 3 shows
                        // "+9" in iceColor.
                        damageMod += attr.strength;
                    }
                }

                labels.propertyText1.text = ScriptLocalization.terms.damage;
                labels.propertyValue1.text = string.Format("{0:D}-{1:D}\n", minDamage, maxDamage);
                
                labels.propertyElementalLabel1.text = ScriptLocalization.terms.bonus;
                labels.propertyElementalIcon1.SelectedSprite = (int)PropertyElemental1.Strenght;
                labels.propertyElementalValue1.text = string.Format("+{0:D}", damageMod);
                labels.propertyElementalValue1.outlineColor = damageModColor;
                labels.propertyInfo1.HintKey = "weapon_damage_explanation";
                labels.propertyIcon1.SelectedSprite = (int)Property1.Damage;

                labels.propertyText2.text = ScriptLocalization.phrases.critical_chance;
                labels.propertyValue2.text = string.Format("{0:D}%", critMod);
                labels.propertyInfo2.HintKey = "critical_explanation";
                labels.propertyIcon2.SelectedSprite = (int)Property2.Crit;

                labels.propertyText3.text = ScriptLocalization.terms.durability;
                labels.propertyValue3.text = string.Format("{0:D}/{1:D}\n", durabilityCur, durabilityMax);
                labels.propertyInfo3.HintKey = "durability_explanation";
                labels.propertyIcon3.SelectedSprite = (int)Property3.Durability;

                if (idata.elementalType == DamageType.Physical || idata.elementalType == DamageType.Poisoned)
                {
                    labels.damageTypeIcon.enabled = false;
                } else
                {
                    labels.damageTypeIcon.enabled = true;
                    labels.damageTypeIcon.SelectedSprite = (int)GetDamageProperty(idata.elementalType);
                }
                labels.damageTypeInfo.HintKey = "weapon_elemental_explanation";
            }
            else if (idata.equipmentType == EquipmentType.Armor || idata.equipmentType == EquipmentType.Helmet)
            {
                // Armor and helmets fill only rows 1 and 2; row 3 and the bonus row are not
                // written here.
                int armor = Configurations.FindValue<int>(dbQuery.Get("base"));

                labels.propertyText1.text = ScriptLocalization.terms.armor;
                labels.propertyValue1.text = string.Format("{0:D}", armor);
                labels.propertyInfo1.HintKey = "helmet_armor_explanation";
                labels.propertyIcon1.SelectedSprite = (int)Property1.Armor;

                labels.propertyText2.text = ScriptLocalization.terms.durability;
                labels.propertyValue2.text = string.Format("{0:D}/{1:D}\n", durabilityCur, durabilityMax);
                labels.propertyInfo2.HintKey = "durability_explanation";
                labels.propertyIcon2.SelectedSprite = (int)Property2.Durability;
            }
            else if (idata.equipmentType == EquipmentType.Shield)
            {
                // Shields read "chance" as block chance and show it as a percentage.
                int block = Configurations.FindValue<int>(dbQuery.Get("chance"));

                labels.propertyText1.text = ScriptLocalization.phrases.block_chance ;
                labels.propertyValue1.text = string.Format("{0}%", block);
                labels.propertyInfo1.HintKey = "block_explanation";
                labels.propertyIcon1.SelectedSprite = (int)Property1.BlockChance;

                labels.propertyText2.text = ScriptLocalization.terms.durability;
                labels.propertyValue2.text = string.Format("{0:D}/{1:D}\n", durabilityCur, durabilityMax);
                labels.propertyInfo2.HintKey = "durability_explanation";
                labels.propertyIcon2.SelectedSprite = (int)Property2.Durability;
            }

            else if (idata.equipmentType == EquipmentType.Ring)
            {
                // For rings the durability field is an index into Constants.ringModifiers; an
                // index past the end is logged and the name stays empty.
                if(Constants.ringModifiers.Length <= idata.durability)
                {
                    Debug.LogError(string.Format("No ringModifier with index of {0}", idata.durability));
                } else
                {
                    name = ScriptLocalization.Get("gear/ring_name");
                    // The description key comes from the modifier's description_key, not from the
                    // item name.
                    description = ScriptLocalization.Get(string.Format("gear/{0}_description", Constants.ringModifiers[idata.durability].description_key));
                }
            }
        }

        else if (idata.type == ItemType.Consumable || idata.type == ItemType.Material)
        {
            // Consumables and materials set only name and description; the property rows are not
            // written.
            name = ScriptLocalization.Get(string.Format("consumables/{0}_name", objectName));
            description = ScriptLocalization.Get(string.Format("consumables/{0}_description", objectName));
        }

        labels.name.text = name;
        // Falls back to an empty string if the localized description is null.
        labels.description.text = description ?? string.Empty;

        // The icon lookup uses the full item name, not the stripped objectName.
        labels.itemIcon.sprite = Utils.LoadSprite(UIUtils.GetIconName(idata.name));
    }

    /// <summary>
    /// Serializable so the Inspector can assign the nested fields: name, description, icon, three
    /// property rows, a bonus row attached to row 1, and the damage-type icon.
    /// </summary>
    [Serializable]
    private class Labels
    {
        public TextMeshProUGUI name;
        public TextMeshProUGUI description;
        public Image itemIcon;

        public TextMeshProUGUI propertyText1;
        public TextMeshProUGUI propertyValue1;
        public InfoPopup propertyInfo1;
        public MultiSpriteImage propertyIcon1;

        public TextMeshProUGUI propertyElementalLabel1;
        public TextMeshProUGUI propertyElementalValue1;
        public MultiSpriteImage propertyElementalIcon1;

        public TextMeshProUGUI propertyText2;
        public TextMeshProUGUI propertyValue2;
        public InfoPopup propertyInfo2;
        public MultiSpriteImage propertyIcon2;

        public TextMeshProUGUI propertyText3;
        public TextMeshProUGUI propertyValue3;
        public InfoPopup propertyInfo3;
        public MultiSpriteImage propertyIcon3;

        public MultiSpriteImage damageTypeIcon;
        public InfoPopup damageTypeInfo;
    }

    /// <summary>
    /// Callers reach this only for elements other than Physical and Poisoned; any element without a
    /// case falls back to the Fire icon.
    /// </summary>
    private static DamageIcon GetDamageProperty(DamageType elementalType)
    {
        switch (elementalType)
        {
            case DamageType.Fire:
                return DamageIcon.Fire;
            case DamageType.Ice:
                return DamageIcon.Ice;
            case DamageType.Poison:
                return DamageIcon.Poison;
            case DamageType.Shock:
                return DamageIcon.Shock;
            default:
                return DamageIcon.Fire;
        }
    }
}
