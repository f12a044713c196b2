/*
 * Builds icon sprite names from item names; the IItemData overload passes the item's name on and
 * gives null for a null item.
 */
using DataStore2;

public static class UIUtils
{
    // Sprite name of an item's icon: "icon_<item name>"
    public static string GetIconName(string itemName)
    {
        if (string.IsNullOrEmpty(itemName))
        {
            return null;
        }

        // For example, "Sword(Clone) " loses "(Clone)", is trimmed to "Sword" and gives
        // "icon_Sword".
        return "icon_" + itemName.Replace("(Clone)", string.Empty).Trim();
    }

    public static string GetIconName(IItemData idata)
    {
        return idata == null ? null : GetIconName(idata.name);
    }
}
