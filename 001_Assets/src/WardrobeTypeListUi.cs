/*
 * List row and scroll list for wardrobe types; each row shows the outfit name that
 * ClonePanelUi.OutfitName gives for its type.
 */
using UnityEngine.UI;

public class WardrobeTypeListElementUi : ListElementUi<WardrobeManager.WardrobeType>
{
    public Text m_WardrobeTypeName;

    private WardrobeManager.WardrobeType m_WardrobeType;

    public override void SetListElementData(WardrobeManager.WardrobeType listElementData)
    {
        m_WardrobeType = listElementData;
        UpdateData();
    }

    private void UpdateData()
    {
        m_WardrobeTypeName.text = ClonePanelUi.OutfitName(m_WardrobeType);
    }

    public override WardrobeManager.WardrobeType GetItemData()
    {
        return m_WardrobeType;
    }

    public void OnEnable()
    {
        // Refreshes the label on enable as well as when new data arrives.
        UpdateData();
    }
}

public class WardrobeTypeListUi : ItemScrollListUi<WardrobeManager.WardrobeType>
{
}
