using UnityEngine;

/// <summary>
/// Extension to enable a relay beacon during an interactable object.
/// Usage: when interacted with, the associated beacon will become active.
/// </summary>
public class BI_EnableRelayBeacon : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

	public delegate void OnInteractionEventDelegate(AIEntity aie, BasicInteractable bi);
	
	public RelayBeacon m_RelayBeacon;						// The assigned beacon
	
	public When m_When;										// When to trigger			
	
	/// <summary>
	/// The three phases map one to one onto the start, cancel and end callbacks; only the selected
	/// one triggers.
	/// </summary>
	public enum When
	{
		start,
		cancel,
		end
	}

	#region Interface

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		DoTrigger(When.start);
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		DoTrigger(When.end);
	}

	public void InteractionCancel(AIEntity aie)
	{
		DoTrigger(When.cancel);
	}

	void DoTrigger(When when)
	{
		// Activation only ever turns the beacon on, and only if it is not already active; no phase
		// turns it off.
		if (m_RelayBeacon != null && m_When == when)
		{
			if (!m_RelayBeacon.IsActive())
			{
				m_RelayBeacon.Activated = true;
			}
		}				
	}
	
	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}

	#endregion
}
