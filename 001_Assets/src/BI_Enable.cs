/*
 * Sets a target object's active state when an interaction starts or ends, chosen by
 * m_OnInteractionStart. m_Activated records that the action ran, so a one-shot instance acts only
 * once. The flag is cleared on the last pass of a save-game reset, which allows the action again.
 */
using UnityEngine;

/// <summary>
/// Place on an interactable object to enable an object during interaction (instead of the persons controlling it).
/// </summary>
public class BI_Enable : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	[Tooltip("This object becomes enabled/disabled upon interaction")]
	public Transform m_TargetObject;

	[Tooltip("Perform action on interaction start, otherwise do on completion.")]
	public bool m_OnInteractionStart;

	bool m_Activated;

    [Tooltip("Enable the target if true, or disable the target.")]
    public bool m_Enable = true;

	[Tooltip("Only do this once.")]
	public bool m_OneShot = true;

	void Awake()
	{	
		SaveGame.OnReset += OnReset;
	}
	
	void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}
	
	void OnReset (int pass, bool last)
	{
		// Only the final reset pass clears the flag; earlier passes leave it set.
		if (last)
		{
			m_Activated = false;
		}
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		if (m_OnInteractionStart)
		{
			DoAction();
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (!m_OnInteractionStart)
		{
			DoAction();
		}
	}
	
	void DoAction()
	{
		// With m_OneShot off the flag is still set but never blocks, so each call reapplies
		// m_Enable.
		if (m_OneShot && m_Activated)
			return;
				
		if (m_TargetObject == null)
		{			
			// A missing target leaves m_Activated false, so a later call tries again.
			Debug.LogError("No GameObject specified for BI_Enable");
		}
		else
		{
			m_Activated = true;
			m_TargetObject.gameObject.SetActive(m_Enable);
		}
	}
	
	public void InteractionCancel(AIEntity aie)
	{

	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
}
