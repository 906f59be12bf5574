namespace Assets.Scripts.ui.LoadOut
{
    /// <summary>
    /// Events receiver of an ItemSlotUi: its labels and its selection.
    /// </summary>
    public interface IItemSlot
    {
        string GetSlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex);

        string GetEmptySlotLabel(ItemSlotTypes itemSlotType, int itemSlotIndex);

        void OnSlotSelected(ItemSlotTypes itemSlotType, int itemSlotIndex);
    }
}
