/*
 * Closes the generic scroll list over ItemManager.ItemData so it can be used as a component.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDataListUi : ItemScrollListUi<ItemManager.ItemData>
{
}
