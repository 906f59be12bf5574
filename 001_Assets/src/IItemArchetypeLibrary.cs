/// <summary>
/// Item slot kinds and item subcategories; Max comes after the eight real slots, so its value is 8.
/// </summary>
public enum ItemSlotTypes
{
	Gear,
	AugmentationHead,
	AugmentationBody,
	AugmentationArms,
	AugmentationLegs,
	WeaponPistol,
	Weapon,
	WeaponAugmentation,
	Max
};

public enum ItemSubCategories
{
	Standard,
	Drone,
	WeaponAmmo,
	ArmorBody,
	ArmorHead,
	Shields,
	StealthGenerators
};
