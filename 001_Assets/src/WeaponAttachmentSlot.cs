/// <summary>
/// The slot of a weapon that a WeaponAttachment is fitted to.
/// </summary>
public enum WeaponAttachmentSlot
{
	ammo
}
