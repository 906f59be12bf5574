/*
 * Specialises the item load-out panel for gear. It lists only available items whose slot is Gear
 * and always reports the Gear slot type. The selected slot index comes from a GearSlotPanelUi
 * found under the slots container, and slot clicks from that child panel are forwarded into the
 * base panel's OnSlotSelected handling.
 */
using Assets.Scripts.ui.LoadOut;

namespace Assets.Scripts.ui.LoadOut.Gear
{
    public class GearPanelUi : ItemLoadOutPanelUi
    {
        protected GearSlotPanelUi m_GearSlotPanelUi;

        protected override void MenuPanelAwake()
        {
            // The child panel is resolved and subscribed before the base awake runs, and it is
            // found even when inactive.
            m_GearSlotPanelUi = m_SlotsContainer.GetComponentInInstance<GearSlotPanelUi>(true);
            m_GearSlotPanelUi.OnSlotSelected += OnGearSlotSelected;
            base.MenuPanelAwake();
        }

        protected override void OnMenuPanelEnable()
        {
            base.OnMenuPanelEnable();
            ItemListUi.EmptyListText.text = TextManager.GetLoc("NO_GEAR_TEXT");
        }

        protected override bool ItemFilter(ItemManager.ItemData itemData)
        {
            if (!GetLoadoutMenuManager().IsAvailable(itemData)) return false;

            return itemData.m_Slot == ItemSlotTypes.Gear;
        }

        public override int GetSelectedSlotIndex()
        {
            return m_GearSlotPanelUi.SelectedSlotIndex;
        }

        public override ItemSlotTypes GetSelectedItemSlotType()
        {
            return ItemSlotTypes.Gear;
        }

        public void OnGearSlotSelected(ItemSlotTypes itemSlotType, int gearSlotIndex)
        {
            OnSlotSelected();
        }

        protected override void ValidateCurrentSlotSelection()
        {
            m_GearSlotPanelUi.ValidateCurrentSelectedSlot();
            // The gear slot index is corrected first, so the base validation runs against the
            // adjusted selection.
            base.ValidateCurrentSlotSelection();
        }
    }
}
