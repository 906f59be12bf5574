namespace Assets.Scripts.ui.LoadOut
{
    /// <summary>
    /// Receiver of the item type chosen on an ItemTypeSelectorUi.
    /// </summary>
    public interface ITypeSelectorEvents
    {
        void OnTypeSelected(ItemSlotTypes itemSlotType);
    }
}
