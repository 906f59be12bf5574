/*
 * Tells the interaction to finish once the interacting entity reports full ammo, but only when
 * m_HasFullAmmo is set; its other hooks do nothing.
 */
using UnityEngine;

public class BI_EndOn : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	public bool m_HasFullAmmo;

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
	}

	public void InteractionCancel (AIEntity aie)
	{
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		// With the flag off this always returns false.
		if (m_HasFullAmmo)
		{
			if (aie.HasFullAmmo())
			{
				return true;
			}
		}

		return false;
	}

	public void ApplyNonInteractive() {
	}
}
