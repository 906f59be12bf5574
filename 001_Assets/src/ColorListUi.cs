using UnityEngine;
using UnityEngine.UI;

public class ColorListElementUi : ListElementUi<Color>
{
    public Image m_ColorImage;

    /// <summary>
    /// Stays clear until data is set, so an unset swatch draws transparent.
    /// </summary>
    private Color m_SelectedColor = Color.clear;

    public override void SetListElementData(Color listElementData)
    {
        m_SelectedColor = listElementData;
        UpdateContent();
    }

    private void UpdateContent()
    {
        m_ColorImage.color = m_SelectedColor;
    }

    public override Color GetItemData()
    {
        return m_SelectedColor;
    }
}

public class ColorListUi : ItemScrollListUi<Color> {}
