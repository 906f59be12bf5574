using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extension to change whether an entity is ignoring input.
/// Usage: when a interactable is used the agent entity may be prevent from moving by stopping input from
/// the controller. Alternatively, this may happen some time after the interaction has started.
/// </summary>
public class BI_Ignore : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, ICallback {

	public IgnoreInstruction m_IgnoreInputStart;    							// When interaction starts, ignore the abrity to move?
	public IgnoreInstruction m_IgnoreInputEnd;									// When interaction ends, ignore the abrity to move?
	public IgnoreInstruction m_IgnoreInputCancel;								// When interaction is canceled ignore the abrity to move?

	[Tooltip("Will change the state of IgnoreInput after x seconds if timer is > 0.0f.")]	
    public float m_IgnoreInputAfterTimer;                                       // For how long ignore the ability to move after interaction starts
	public IgnoreInstruction m_IgnoreInputValueAfterTimer;								// If timer is above 0.0f, this is the ignore value to be applied to the entity.

	/// <summary>
	/// The input state an entity had the first time it was seen here, used by revert, plus its
	/// countdown.
	/// </summary>
	class EntityEntry
	{
		public AIEntity m_AIEntity;
		public bool m_PreviousIgnoreInputState;
		public float m_Timer;
	}

	/// <summary>
	/// Entries are never removed, so revert always restores the state captured on the entity's
	/// first interaction, not its latest.
	/// </summary>
	List<EntityEntry> m_EntityEntries = new List<EntityEntry>(); 

	public enum IgnoreInstruction
	{
		NONE,				// No change applied
		ignore,				// do ignore
		dontIgnore,			// dont ignore
		revert,				// set to the opposite of the IgnoreInput's value that was before it was used on the interactable
	}

	void Awake()
	{
    }
	
	#region Interface

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		// Setup entitiy entry
		EntityEntry ee = GetEntityEntry(aie);

		// Set IgnoreInput
		SetIgnoreInput(aie, m_IgnoreInputStart);

		// Setup clear timer if needed
		if (m_IgnoreInputAfterTimer > 0.0f && m_IgnoreInputValueAfterTimer != IgnoreInstruction.NONE)
		{
			// The countdown is reset only at start; with a timer of 0 or an instruction of NONE,
			// no delayed change happens.
			ee.m_Timer = m_IgnoreInputAfterTimer;
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
		if (m_IgnoreInputAfterTimer > 0.0f && m_IgnoreInputValueAfterTimer != IgnoreInstruction.NONE)
		{
			EntityEntry ee = GetEntityEntry(aie);

			ee.m_Timer -= Time.deltaTime;
			// Once the countdown expires the delayed instruction is reapplied on every later tick,
			// overriding other changes until the interaction ends.
			if (ee.m_Timer <= 0.0f)
			{
				SetIgnoreInput(aie, m_IgnoreInputValueAfterTimer);
			}
		}
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		SetIgnoreInput(aie, m_IgnoreInputEnd);
	}

	public void InteractionCancel(AIEntity aie)
	{
		SetIgnoreInput(aie, m_IgnoreInputCancel);
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}

	bool HasEntityEntry(AIEntity aie)
	{
		foreach(EntityEntry ee in m_EntityEntries)
		{
			if (ee.m_AIEntity == aie)
			{
				return true;
			}
		}
		return false;
	}
		
	EntityEntry GetEntityEntry(AIEntity aie)
	{
		foreach(EntityEntry ee in m_EntityEntries)
		{
			if (ee.m_AIEntity == aie)
			{
				return ee;
			}
		}

		EntityEntry newee = new EntityEntry();
		newee.m_AIEntity = aie;
		newee.m_PreviousIgnoreInputState = aie.m_IgnoreInput;
		newee.m_Timer = 0.0f;
		m_EntityEntries.Add(newee);
		return newee;
	}

	void SetIgnoreInput(AIEntity aie, IgnoreInstruction instruction)
	{
		EntityEntry ee = GetEntityEntry(aie);

		switch(instruction)
		{
		case IgnoreInstruction.NONE: 
			break;
		case IgnoreInstruction.ignore:
			aie.m_IgnoreInput = true;
			break;
		case IgnoreInstruction.dontIgnore:
			aie.m_IgnoreInput = false;
			break;
		case IgnoreInstruction.revert:
			// Restores the captured earlier state rather than inverting the current value.
			aie.m_IgnoreInput = ee.m_PreviousIgnoreInputState;
			break;
		}
	}
	
	#endregion

	#region ICallback
	
	public void Logic()
	{
	}
	
	public void Callback()
	{
	}

	public bool IsDestroyed()
	{
		if (this == null)
			return true;
		return false;
	}
	#endregion
}
