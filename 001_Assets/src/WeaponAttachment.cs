/*
 * Base for weapon attachments, recording the slot each one occupies.
 */
using UnityEngine;

public class WeaponAttachment
{
	protected WeaponAttachmentSlot m_Slot;
	private ModifierData5L[] m_Modifiers;

	public WeaponAttachment(WeaponAttachmentSlot _Slot)
	{
		this.m_Slot = _Slot;
	}
}
