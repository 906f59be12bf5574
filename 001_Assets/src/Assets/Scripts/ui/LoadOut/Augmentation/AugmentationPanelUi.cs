/*
 * Drives the augmentation loadout page. On awake it finds the slots panel inside the slots
 * container and subscribes to its slot choice. Each choice calls the base OnSlotSelected to
 * refresh the page. The item filter then keeps only available items whose slot equals the type the
 * slots panel reports as selected.
 */
namespace Assets.Scripts.ui.LoadOut.Augmentation
{
    /// <summary>
    /// Loadout page for augmentations: the side panel picks the body slot, the list shows the
    /// available augmentations for that slot.
    /// </summary>
    public class AugmentationPanelUi : ItemLoadOutPanelUi
    {
        protected AugmentationSlotsPanelUi m_AugmentationSlotsPanelUi;

        protected override void MenuPanelAwake()
        {
            m_AugmentationSlotsPanelUi = m_SlotsContainer.GetComponentInInstance<AugmentationSlotsPanelUi>(true);
            m_AugmentationSlotsPanelUi.OnSlotSelected += OnAugmentationSlotSelected;
            base.MenuPanelAwake();
        }

        protected override bool ItemFilter(ItemManager.ItemData itemData)
        {
            if (!GetLoadoutMenuManager().IsAvailable(itemData)) return false;

            return itemData.m_Slot == GetSelectedItemSlotType();
        }

        /// <summary>
        /// An augmentation slot holds a single item, so the index is always 0. This matches the
        /// ItemSlotIndex that AugmentationSlot gives its slot UI.
        /// </summary>
        public override int GetSelectedSlotIndex()
        {
            return 0;
        }

        public override ItemSlotTypes GetSelectedItemSlotType()
        {
            return m_AugmentationSlotsPanelUi.GetSelectedSlotType();
        }

        /// <summary>
        /// The incoming type and index are ignored because GetSelectedItemSlotType reads the
        /// selected type back from the slots panel.
        /// </summary>
        public void OnAugmentationSlotSelected(ItemSlotTypes itemSlotType, int slotIndex)
        {
            OnSlotSelected();
        }
    }
}
