namespace Assets.Scripts.ui
{
    /// <summary>
    /// Decides whether an item is listed by the item data sources of the loadout and research menus.
    /// </summary>
    public delegate bool FilterDelegate(ItemManager.ItemData itemData);
}
