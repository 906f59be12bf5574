/*
 * List row that previews a wardrobe colour palette as four image swatches and returns that palette
 * as its item data.
 */
using UnityEngine.UI;

internal class ClothingColorPaletteElementUi : ListElementUi<WardrobeManager.ColorPallet>
{
    // assign images
    public Image m_UpperPrimaryColorElementUi;

    public Image m_LowerPrimaryColorElementUi;

    public Image m_UpperSecondaryColorElementUi;

    public Image m_LowerSecondaryColorElementUi;

    // interal state
    private WardrobeManager.ColorPallet m_ColorPalette;

    public override void SetListElementData(WardrobeManager.ColorPallet colorPalette)
    {
        m_ColorPalette = colorPalette;
        PopulateFields();
    }

    private void PopulateFields()
    {
        // Palette indices map as 0 upper primary, 1 upper secondary, 2 lower primary and 3 lower
        // secondary.
        Utils.SetColorIgnoreAlpha(m_UpperPrimaryColorElementUi, m_ColorPalette.GetColor(0));
        Utils.SetColorIgnoreAlpha(m_LowerPrimaryColorElementUi, m_ColorPalette.GetColor(2));
        Utils.SetColorIgnoreAlpha(m_UpperSecondaryColorElementUi, m_ColorPalette.GetColor(1));
        Utils.SetColorIgnoreAlpha(m_LowerSecondaryColorElementUi, m_ColorPalette.GetColor(3));
    }

    public override WardrobeManager.ColorPallet GetItemData()
    {
        return m_ColorPalette;
    }
}
