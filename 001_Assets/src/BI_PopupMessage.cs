using UnityEngine;

/// <summary>
/// Displays a notification to the player when an interaction occurs.
/// </summary>
public class BI_PopupMessage : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	public string m_StartMessage;						// Message text to be displayed at start of interaction.
	public string m_EndMessage;							// Message text to be displayed at end of interaction.
	public string m_CancelMessage;						// Message text to be displayed at cancelation of interaction.

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		if (m_StartMessage.Length > 0)
		{
			Manager.GetUIManager().GetEventPopUpUi().AddMessage(TextManager.GetLoc(m_StartMessage), null);
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{		
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (m_EndMessage.Length > 0)
		{
			Manager.GetUIManager().GetEventPopUpUi().AddMessage(TextManager.GetLoc(m_EndMessage), null);
		}		
	}

	public void InteractionCancel(AIEntity aie)
	{
		if (m_CancelMessage.Length > 0)
		{
			Manager.GetUIManager().GetEventPopUpUi().AddMessage(TextManager.GetLoc(m_CancelMessage), null);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
}
