/*
 * Tracks which gear slot is selected among the GearSlot children and keeps each slot's highlight
 * in step with that choice. Slots report clicks through OnGearSlotSelected, which stores the index
 * and passes the event on. Every frame the selection is validated against the load-out manager and
 * the highlights are reapplied. An index that can no longer be assigned falls back to the first
 * enabled slot, or to -1 when no slot is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Gear
{
    public class GearSlotPanelUi : MonoBehaviour
    {
        public AvailableItemsDataSource m_AvailableItemsDataSource;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnSlotSelected { get; set; }

        protected readonly List<GearSlot> m_GearSlots = new List<GearSlot>();
        /// <summary>
        /// -1 means no slot is selected; other values are GearSlot.m_GearSlotIndex values, not
        /// positions in m_GearSlots.
        /// </summary>
        protected int m_SelectedSlotIndex = -1;
        public int SelectedSlotIndex { get { return m_SelectedSlotIndex; } set { m_SelectedSlotIndex = value; } }

        // Use this for initialization
        void Awake ()
        {
            InitializeGearSlots();
            UpdateSlotSelectionState();
        }

        private void InitializeGearSlots()
        {
            // Fills the list with GearSlot components on this object and its active children once,
            // at Awake; slots added later are not subscribed.
            GetComponentsInChildren(m_GearSlots);
            foreach (GearSlot gearSlot in m_GearSlots)
            {
                gearSlot.OnGearSlotSelected += OnGearSlotSelected;
            }
        }

        // Update is called once per frame
        void Update ()
        {
            ValidateCurrentSelectedSlot();
            UpdateSlotSelectionState();
        }

        private void UpdateSlotSelectionState()
        {
            foreach (GearSlot gearSlot in m_GearSlots)
            {
                // Each slot whose index equals the selection is highlighted; with -1 none are.
                gearSlot.SetSelected(gearSlot.GearSlotIndex == m_SelectedSlotIndex);
            }
        }

        public void ClearSelection()
        {
            m_SelectedSlotIndex = -1;
        }

        public void OnGearSlotSelected(ItemSlotTypes slotType, int gearSlotIndex)
        {
            m_SelectedSlotIndex = gearSlotIndex;
            if (OnSlotSelected != null)
            {
                OnSlotSelected(slotType, gearSlotIndex);
            }
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }

        public void ValidateCurrentSelectedSlot()
        {
            // If the slot is not available then clear the filter and require re filter
            if (SelectedSlotIndex == -1 || !GetLoadoutMenuManager().CanAssignToSlot(ItemSlotTypes.Gear, SelectedSlotIndex))
            {
                // The fallback takes the first enabled slot in list order.
                foreach (GearSlot gearSlot in m_GearSlots)
                {
                    if (gearSlot.IsEnabled())
                    {
                        SelectedSlotIndex = gearSlot.GearSlotIndex;
                        return;
                    }
                }

                // Reached only when no slot is enabled, leaving nothing selected.
                SelectedSlotIndex = -1;
            }
        }
    }
}
