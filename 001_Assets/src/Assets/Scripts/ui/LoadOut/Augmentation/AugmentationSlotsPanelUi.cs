using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.ui.LoadOut;

namespace Assets.Scripts.ui.LoadOut.Augmentation
{
    // Handles the side panel of different types of slots the player can work with
    public class AugmentationSlotsPanelUi : MonoBehaviour
    {
        [Tooltip("Receives notifications on selected slot type")]
        public GameObject m_EventGameObject;

        // Called on slot selected
        public ItemLoadOutPanelUi.SlotSelectedDelegate OnSlotSelected { get; set; }

        protected List<AugmentationSlot> m_AugmentationSlots;

        // Type of the currently chosen slot.
        protected AugmentationSlotType m_SelectedSlotType = AugmentationSlotType.AugmentationNone;

        // Returns all AugmentationSlot components in the children of this panel.
        public List<AugmentationSlot> AugmentationSlots
        {
            get
            {
                // The lookup runs once and is cached, so slots added as children later are never
                // picked up; the true argument also includes inactive slots.
                if (m_AugmentationSlots == null)
                {
                    m_AugmentationSlots = GetComponentsInChildren<AugmentationSlot>(true).ToList();
                }
                return m_AugmentationSlots;
            }
        }

        // Use this for initialization
        private void Start()
        {
            InitializeAugmentationSlots();
        }

        // Assigns the proper callbacks to the slots listed in the side panel
        private void InitializeAugmentationSlots()
        {
            foreach (AugmentationSlot augmentationSlot in AugmentationSlots)
            {
                // Subscribed in Start and never removed; calling this again would register the
                // handler twice and fire each selection twice.
                augmentationSlot.OnAugmentationSlotSelected += AugmentationSlotSelected;
            }
        }

        // Marks the slot matching the selected slot type as selected and all others as not selected
        private void UpdateSlots()
        {
            foreach (AugmentationSlot augmentationSlot in AugmentationSlots)
            {
                // Only one slot type can match, so at most one slot is highlighted; with
                // AugmentationNone no slot is highlighted unless a slot carries that type.
                augmentationSlot.SetSelected(augmentationSlot.AugmentationSlotType == m_SelectedSlotType);
            }
        }

        public void ClearSelection()
        {
            // Resets to AugmentationNone, which clears the highlight from every slot.
            m_SelectedSlotType = AugmentationSlotType.AugmentationNone;
            UpdateSlots();
        }

        public void SetSelectedSlot(AugmentationSlotType augmentationSlotType)
        {
            m_SelectedSlotType = augmentationSlotType;
            UpdateSlots();
        }

        // Callback that is trigger when an augmentation slot is selected. Updates the side bar
        public void AugmentationSlotSelected(ItemSlotTypes itemSlotType, int slotIndex)
        {
            // The cast assumes both enums share numeric values for augmentation slots; a mismatch
            // would select the wrong type silently.
            m_SelectedSlotType = (AugmentationSlotType)itemSlotType;
            UpdateSlots();

            if (OnSlotSelected != null)
            {
                // we don't want SlotSelected(), which is what is normally called, we
                // basically want to bypass whatever the item panel does for selecting slots
                // because this is for augmentation slots only
                OnSlotSelected((ItemSlotTypes)m_SelectedSlotType, 0);
            }
        }

        public ItemSlotTypes GetSelectedSlotType()
        {
            // Converts back with the same shared-value assumption used when the type was set.
            return (ItemSlotTypes)m_SelectedSlotType;
        }
    }
}
