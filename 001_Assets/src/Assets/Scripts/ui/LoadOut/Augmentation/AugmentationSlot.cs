/*
 * Wraps one augmentation slot's prefab instance. Construct takes the ItemSlotUi from the built
 * prefab and makes this object its events receiver. It tags the slot UI with the ItemSlotTypes
 * value cast from the augmentation type and with index 0, then applies any selection set earlier.
 * Clicks come back through OnSlotSelected and are passed on through OnAugmentationSlotSelected
 * with this slot's type. Labels come from localized text.
 */
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Augmentation
{
    /// <summary>
    /// One augmentation slot of the side panel. It builds an ItemSlotUi from its prefab and passes
    /// selection on with its augmentation type.
    /// </summary>
    public class AugmentationSlot : UiPrefabContainer, IItemSlot
    {
        [Tooltip("Which augmentation slot does this represent")]
        public AugmentationSlotType m_AugmentationSlotType;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnAugmentationSlotSelected { get; set; }

        public AugmentationSlotType AugmentationSlotType { get { return m_AugmentationSlotType; } }

        protected ItemSlotUi m_ItemSlotUi;
        /// <summary>
        /// Remembers a selection requested before Construct, while m_ItemSlotUi is still null, so
        /// that Construct can apply it.
        /// </summary>
        protected bool m_Selected;

        protected override void Construct()
        {
            base.Construct();

            m_ItemSlotUi = m_UiPrefab.GetComponent<ItemSlotUi>();
            m_ItemSlotUi.SetEventsReceiver(this);
            // The cast works because each AugmentationSlotType member takes its value from the
            // matching ItemSlotTypes member.
            m_ItemSlotUi.ItemSlotType = (ItemSlotTypes)m_AugmentationSlotType;
            m_ItemSlotUi.ItemSlotIndex = 0;
            m_ItemSlotUi.SetSelected(m_Selected);
            m_ItemSlotUi.gameObject.SetActive(true);
        }

        public void SetSelected(bool selected)
        {
            m_Selected = selected;
            if (m_ItemSlotUi != null)
            {
                m_ItemSlotUi.SetSelected(selected);
            }
        }

        public void OnSlotSelected(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            if (OnAugmentationSlotSelected != null)
            {
                // Sends this slot's own type instead of the incoming one. Nothing happens when
                // there is no subscriber.
                OnAugmentationSlotSelected((ItemSlotTypes)m_AugmentationSlotType, itemSlotIndex);
            }
        }

        public string GetEmptySlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            return TextManager.GetLoc("SLOT_EMPTY");
        }

        public string GetSlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            // The key is built from the enum name and the index, so AugmentationHead with index 0
            // gives SLOT_AugmentationHead_0.
            return TextManager.GetLoc(string.Format("SLOT_{0}_{1}", itemSlotType, itemSlotIndex));
        }
    }
}
