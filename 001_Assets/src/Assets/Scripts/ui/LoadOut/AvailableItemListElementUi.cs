using Assets.Scripts.ui.LoadOut;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut
{
    // Displays a single item in the listbox.
    // This component is attached to a ListElementItemUi prefab
    internal class AvailableItemListElementUi : ListElementUi<ItemManager.ItemData>
    {
        // Name label field
        public Text m_NameField;
        // Status field
        public ItemStatusField m_StatusField;

        // Image of the item in the icon slot on the left side.
        public Image m_Image;

        // Item represented in this UI element.
        private ItemManager.ItemData m_ItemData;

        // This function is used to update the Ui.
        public override void SetListElementData(ItemManager.ItemData itemData)
        {
            m_ItemData = itemData;
            m_StatusField.SetItem(m_ItemData);
            UpdateUi();
        }

        protected Color GetIconColor()
        {
            // Equipped item and slot index come from the loadout manager, so the tint follows the
            // current selection rather than anything stored on this element.
            LoadoutMenuManager mm = Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
            ItemManager.ItemData selectedItem = mm.GetEquippedItem();
            int selectedSlotIndex = mm.GetSelectedSlotIndex();
            
            // An item that can't be equipped but can be bought still gets the Equippable tint.
            bool isEquippable = mm.CanEquip(m_ItemData, selectedItem, selectedSlotIndex) 
                || mm.CanPurchase(m_ItemData, selectedItem, selectedSlotIndex);

            return isEquippable ? SrColors.Equippable : SrColors.NotEquippable;

        }

        private void UpdateUi()
        {
            if (m_ItemData == null)
            {
                SetName(string.Empty);
                m_Image.sprite = null;
                // Clear colour hides the icon even before the object is deactivated below.
                m_Image.color = Color.clear;
            }
            else
            {
                SetName(m_ItemData.m_LocName);
                m_Image.sprite = m_ItemData.m_UIIcon;
                m_Image.color = GetIconColor();
            }

            // Runs for both branches, so an item without a UI icon also hides the image object.
            m_Image.gameObject.SetActive(m_Image.sprite != null);
        }

        // Sets name onto Name Field.
        protected void SetName(string itemName)
        {
            // The name label is optional; the status field and image are used with no null check.
            if (m_NameField != null)
            {
                m_NameField.text = itemName;
            }
        }

        // Gets data item.
        public override ItemManager.ItemData GetItemData()
        {
            return m_ItemData;
        }

        public override void ListItemUpdate()
        {
            UpdateUi();
            // Refresh this element first so the base update sees current data.
            base.ListItemUpdate();
        }
    }
}
