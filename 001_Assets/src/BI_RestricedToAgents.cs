/*
 * Limits an interactable to AgentAI entities: IsInteractable rejects every other AIEntity, and the
 * remaining hooks do nothing.
 */
using UnityEngine;

public class BI_RestricedToAgents : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

	public bool IsInteractable(AIEntity aie)
	{
		// A null entity also yields false.
		return aie is AgentAI;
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
