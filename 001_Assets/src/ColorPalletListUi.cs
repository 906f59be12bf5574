/*
 * Scroll list typed for wardrobe colour palettes, with no behaviour beyond the generic list.
 */
using UnityEngine;

public class ColorPalletListUi : ItemScrollListUi<WardrobeManager.ColorPallet>
{
}
