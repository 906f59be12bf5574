/*
 * Shows the name, description and icon of one equipable item, or a placeholder title when no item
 * is given. SetItemDetails is the single entry point. It stores the item and scrolls the detail
 * view back to the top only when the item differs from the stored one. It then rewrites the text
 * and image on every call, so repeated calls with the same item refresh the content without moving
 * the scroll.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut
{
    public class EquipableItemInfoUi : MonoBehaviour
    {
        public Text m_ItemName;
        public Text m_ItemDetail;
        public Image m_ItemImage;

        protected ScrollRect m_ScrollRect;
        /// <summary>
        /// Shown in place of the item name when SetItemDetails receives null; assigned through
        /// NoItemTitle.
        /// </summary>
        protected string m_NoItemTitle;

        protected ItemManager.ItemData m_ItemData;

        public string NoItemTitle
        {
            get { return m_NoItemTitle; }
            set { m_NoItemTitle = value; }
        }

        public ScrollRect ScrollRect
        {
            // Looked up among children, including inactive ones, and cached; while none is found
            // the lookup repeats on every access and yields null.
            get { return m_ScrollRect ?? (m_ScrollRect = gameObject.GetComponentInChildren<ScrollRect>(true)); }
        }

        public void SetItemDetails(ItemManager.ItemData itemData)
        {
            if (m_ItemData != itemData)
            {
                m_ItemData = itemData;
                OnItemDataChanged();
            }
            // Runs even for an unchanged item, so its text and icon are rebuilt on every call.
            UpdateUiContent(itemData);
        }

        private void UpdateUiContent(ItemManager.ItemData itemData)
        {
            UpdateItemDetails(itemData);
            UpdateItemImage(itemData);
        }

        private void UpdateItemImage(ItemManager.ItemData itemData)
        {
            m_ItemImage.sprite = itemData != null ? itemData.m_UIIcon : null;
            // The image object is hidden both when there is no item and when the item has no icon.
            m_ItemImage.gameObject.SetActive(m_ItemImage.sprite != null);
        }

        private void UpdateItemDetails(ItemManager.ItemData itemData)
        {
            if (itemData == null)
            {
                m_ItemName.text = m_NoItemTitle;
                m_ItemDetail.text = string.Empty;
            }
            else
            {
                m_ItemName.text = itemData.m_LocName;
                m_ItemDetail.text = itemData.GetDescription(null, true);
            }
        }

        private void OnItemDataChanged()
        {
            if (ScrollRect != null)
            {
                // 1 is the top of the vertical range, so a newly chosen item starts with its
                // description scrolled to the top.
                ScrollRect.verticalNormalizedPosition = 1;
            }
        }

        // ReSharper disable once UnusedMember.Local
        private void Awake()
        {
            Utils.LogErrorIfNull(m_ItemName, "m_ItemName is null");
            Utils.LogErrorIfNull(m_ItemDetail, "m_ItemDetail is null");
        }
    }
}
