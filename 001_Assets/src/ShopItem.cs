/// <summary>
/// Shop items known to code by name.
/// </summary>
public static class ShopItem
{
    /// <summary>
    /// Item ids (ItemManager.ItemData.m_ID) of the items the tutorials check for.
    /// </summary>
    public enum ItemID
    {
        SILENCER1
    }
}
