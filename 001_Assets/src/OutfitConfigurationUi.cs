/*
 * Groups inspector references to the outfit editor's widgets: the palette, trim colour, accessory,
 * style and wardrobe type lists. It also holds the labels and swatches that show the current
 * choice, and defines no methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutfitConfigurationUi : MonoBehaviour
{
    [Tooltip("Parent of trim color selection elements")]
    public RectTransform m_TrimColorParent;

    [Tooltip("Displays color palette list")]
    public ColorPalletListUi m_ColorPaletteList;

    [Tooltip("Where to locate color list scroll bar")]
    public UiPrefabContainer m_ColorPaletteScrollbarContainer;

    [Tooltip("Displays trim color list")]
    public ColorListUi m_TrimColorListUi;

    [Tooltip("Displays list of available accessory options")]
    public StringListUi m_AccessoryItemsListUi;

    [Tooltip("Displays primary color from selected palette")]
    public Image m_SelectedPrimaryColor;

    [Tooltip("Displays secondary color from selected palette")]
    public Image m_SelectedSecondaryColor;

    [Tooltip("Displays name of selected style")]
    public Text m_SelectedStyleText;

    [Tooltip("Select style")]
    public StringListUi m_StyleListUi;

    [Tooltip("Displays name of selected outfit")]
    public Text m_SelectedOutfitText;

    [Tooltip("Displays wardrobe type options")]
    public RectTransform m_WardrobeTypeOptions;
    
    [Tooltip("Displays wardrobe type list")]
    public WardrobeTypeListUi m_WardrobeTypeList;
}
