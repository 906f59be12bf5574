/*
 * Represents one gear slot in the load-out screen as a prefab container. Its instantiated
 * ItemSlotUi is set up as a Gear slot carrying this component's index. Selection state is kept
 * locally, so it can be set before the prefab exists and is applied in Construct. Clicks reported
 * back through IItemSlot are forwarded to OnGearSlotSelected, with the slot type forced to Gear.
 */
using UnityEngine;

namespace Assets.Scripts.ui.LoadOut.Gear
{
    public class GearSlot : UiPrefabContainer, IItemSlot
    {
        [Tooltip("Which gear slot does this represent (zero based)")]
        public int m_GearSlotIndex;

        public ItemLoadOutPanelUi.SlotSelectedDelegate OnGearSlotSelected { get; set; }
        
        public int GearSlotIndex { get { return m_GearSlotIndex; } }
        
        protected ItemSlotUi m_ItemSlotUi;
        protected bool m_Selected;

        protected override void Construct()
        {
            base.Construct();

            m_ItemSlotUi = m_UiPrefab.GetComponent<ItemSlotUi>();
            m_ItemSlotUi.SetEventsReceiver(this);
            m_ItemSlotUi.ItemSlotType = ItemSlotTypes.Gear;
            m_ItemSlotUi.ItemSlotIndex = m_GearSlotIndex;
            // Applies any selection made before construction, while m_ItemSlotUi was still null.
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
        
        public bool IsEnabled()
        {
            // Reports false until Construct has created the slot UI.
            return m_ItemSlotUi != null && m_ItemSlotUi.IsEnabled();
        }

        public void OnSlotSelected(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            if (OnGearSlotSelected != null)
            {
                OnGearSlotSelected(ItemSlotTypes.Gear, itemSlotIndex);
            }
        }

        public string GetEmptySlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            return TextManager.GetLoc("SLOT_EMPTY");
        }

        public string GetSlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex)
        {
            // The key is built from the enum name and the index; for example, Gear with index 2
            // gives SLOT_Gear_2.
            return TextManager.GetLoc(string.Format("SLOT_{0}_{1}", itemSlotType, itemSlotIndex));
        }
    }
}
