/*
 * Fires one boss trigger of the configured type at a single point in an interaction, chosen by
 * m_TriggerTime: start, end or cancel. The trigger is a static call, so which entity is
 * interacting makes no difference.
 */
using UnityEngine;


public class BI_BossTrigger : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	public enum TriggerTime
	{
		start,
		cancel,
		end,
	}
	
	public QBossTrigger.TriggerType m_Type;
	public TriggerTime				m_TriggerTime;
	
	// Basic Interactable functions
	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void  InteractionStart(AIEntity aie)
	{
		if(m_TriggerTime == TriggerTime.start)
		{
			QBossTrigger.Trigger(m_Type);
		}
	}

	public void  InteractionLogic(AIEntity aie)
	{
	}

	public void  InteractionEnd(AIEntity aie)
	{
		if(m_TriggerTime == TriggerTime.end)
		{
			QBossTrigger.Trigger(m_Type);
		}
	}

	public void  InteractionCancel(AIEntity aie)
	{
		if(m_TriggerTime == TriggerTime.cancel)
		{
			QBossTrigger.Trigger(m_Type);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void  ApplyNonInteractive()
	{
	}
}
