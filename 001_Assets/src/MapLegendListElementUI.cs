/*
 * Displays one legend row: setting its data copies the icon, tint and label into the row's Image
 * and Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLegendListElementUi : ListElementUi<MapLegendListData>
{

    public Image m_IconImage;

    public Text m_IconText;

    private MapLegendListData m_LegendData;

    public override void SetListElementData(MapLegendListData listElementData)
    {
        m_LegendData = listElementData;
        UpdateUi();
    }

    private void UpdateUi()
    {
        // Builds a new sprite over the whole icon texture, with its pivot at the bottom-left
        // corner, on each update.
        m_IconImage.sprite = Sprite.Create(m_LegendData.m_Icon, new Rect(0, 0, m_LegendData.m_Icon.width, m_LegendData.m_Icon.height), Vector2.zero);
        m_IconImage.color = m_LegendData.m_Color;
        m_IconText.text = m_LegendData.m_EntryText;
    }

    public override MapLegendListData GetItemData()
    {
        return m_LegendData;
    }
}
