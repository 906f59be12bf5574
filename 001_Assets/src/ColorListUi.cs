/*
 * Lists the company colours. Each row paints its image with one colour, and ColorListUi is its own
 * data source, reading count and entries straight from SrColors.CompanyColors.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorListElementUi : ListElementUi<Color>
{
    public Image m_ColorImage;

    /// <summary>
    /// GetItemData returns clear until data has been set.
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

/// <summary>
/// Data source for the colour lists: the company colours.
/// </summary>
public class ColorListUi : ItemScrollListUi<Color>, IListDataSource<Color>
{
    public int Count { get { return SrColors.CompanyColors.Length; } }

    public Color this[int _index] { get { return SrColors.CompanyColors[_index]; } }

    /// <summary>
    /// Nothing to reload, since count and entries are read from the colour array on every access.
    /// </summary>
    public void RefreshData()
    {
    }
}
