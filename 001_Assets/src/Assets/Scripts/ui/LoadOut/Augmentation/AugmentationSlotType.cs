namespace Assets.Scripts.ui.LoadOut.Augmentation
{
    /// <summary>
    /// The augmentation slots, with the same values as their ItemSlotTypes so the two cast into each other.
    /// </summary>
    public enum AugmentationSlotType
    {
        AugmentationNone = -1,
        AugmentationHead = ItemSlotTypes.AugmentationHead,
        AugmentationBody = ItemSlotTypes.AugmentationBody,
        AugmentationArms = ItemSlotTypes.AugmentationArms,
        AugmentationLegs = ItemSlotTypes.AugmentationLegs
    }
}
