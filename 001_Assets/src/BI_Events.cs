using UnityEngine;

/// <summary>
/// Extension for accessing interaction events via direct code.
/// Usage:
/// 1. Get reference to BasicInteractable component included in the same object
/// 2. Add an event handler to the event, for example onInteractionStart.
/// 3. Custom code can then be called!
/// </summary>
public class BI_Events : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
    public delegate void OnInteractionEventDelegate(AIEntity aie, BasicInteractable bi);

    public event OnInteractionEventDelegate OnInteractionStart;
    public event OnInteractionEventDelegate OnInteractionEnd;
    public event OnInteractionEventDelegate OnInteractionCancel;
    public event OnInteractionEventDelegate OnInteractionLogic;

	/// <summary>
	/// Fetched in Awake from the same object; a null reference is passed to handlers if no
	/// BasicInteractable is present.
	/// </summary>
	BasicInteractable m_BasicInteractable;							// Reference to the basic interactable this is included in

	void Awake()
	{
		m_BasicInteractable = GetComponent<BasicInteractable>();
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		if (OnInteractionStart != null)
		{
			OnInteractionStart(aie, m_BasicInteractable);
		}
	}
	
	/// <summary>
	/// Raised on every logic tick of the interaction, so handlers should be cheap.
	/// </summary>
	public void InteractionLogic(AIEntity aie)
	{
		if (OnInteractionLogic != null)
		{
			OnInteractionLogic(aie, m_BasicInteractable);
		}
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (OnInteractionEnd != null)
		{
			OnInteractionEnd(aie, m_BasicInteractable);
		}
	}
	
	public void InteractionCancel(AIEntity aie)
	{
		if (OnInteractionCancel != null)
		{
			OnInteractionCancel(aie, m_BasicInteractable);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
}
