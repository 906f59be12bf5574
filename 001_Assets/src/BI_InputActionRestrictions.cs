/*
 * Supplies a mask of disallowed input actions and asks the interacting entity's m_UID to update
 * its input actions whenever the interaction starts, ends or is cancelled.
 */
using UnityEngine;


public class BI_InputActionRestrictions : MonoBehaviour, UID.IInputActionQuery, BasicInteractable.IBasicInteractableExtension {

	public int m_ActionsNotAllowedMask;

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		aie.m_UID.UpdateInputActions();
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		aie.m_UID.UpdateInputActions();
	}

	public void InteractionCancel (AIEntity aie)
	{
		aie.m_UID.UpdateInputActions();
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}

	/// <summary>
	/// Returns the inspector-set mask as it stands, the same for every entity.
	/// </summary>
	public int GetActionsNotAllowed()
	{
		return m_ActionsNotAllowedMask;
	}
}
