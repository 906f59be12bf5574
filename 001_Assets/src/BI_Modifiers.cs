/*
 * Applies modifiers to interacting entities that have a Modifiers component. Separate one-off
 * lists are added at start, end and cancel, while m_Modifiers are re-added on per-entity timers
 * during the interaction. InteractionStart creates the entity's timer entry, InteractionLogic
 * counts the timers down and re-adds modifiers under m_uid, and end or cancel remove them and drop
 * the entry before adding their own list. m_uid is set in Start.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * Modifiers interactabble object.
 * */
public class BI_Modifiers : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

	/// <summary>
	/// Id passed with each timed modifier, and again to RemoveModifier along with its type.
	/// </summary>
	uint m_uid;

	public ModifierData5L[] m_Modifiers;										// Modifiers to be applied to agent while interacting

	public ModifierData5L[] m_StartModifiers;									// Modifiers to be applied to agent at start of interaction
	public ModifierData5L[] m_EndModifiers;										// Modifiers to be applied to agent at end of interaction
	public ModifierData5L[] m_CancelModifiers;									// Modifiers to be applied to agent on cancel of interaction

	class AIEntityEntry
	{
		public Modifiers m_Mods;												// Modifiers component on the interacting agent
		public float[] m_Timers;												// Modifers timers on the interacting agent
		
		/// <summary>
		/// l must equal m_Modifiers.Length, since timer i pairs with m_Modifiers[i]; timers start
		/// at 0, so every modifier is added on the first logic tick.
		/// </summary>
		public AIEntityEntry(int l, Modifiers mods)
		{
			m_Timers = new float[l];
			m_Mods = mods;
		}
	}

	Dictionary<AIEntity, AIEntityEntry> m_ModTimers = new Dictionary<AIEntity, AIEntityEntry>();

	void Start()
	{
		m_uid = UID.CreateUniqueID();
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		// An entity already present keeps its timers; an entity without Modifiers gets no entry,
		// so logic and removal skip it.
		if (!m_ModTimers.ContainsKey(aie))
		{
			Modifiers mods = aie.GetComponent<Modifiers>();
			if (mods != null)
			{
				m_ModTimers.Add(aie, new AIEntityEntry(m_Modifiers.Length, mods));
			}
		}

		if (m_StartModifiers != null &&
		    m_StartModifiers.Length > 0)
		{
			Modifiers mods = aie.GetComponent<Modifiers>();
			if (mods != null)
			{
				// One-off lists use id 0 rather than m_uid.
				mods.AddModifiers(m_StartModifiers, 0);
			}
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{		
		if (m_ModTimers.ContainsKey(aie))
		{
			AIEntityEntry modEntry = m_ModTimers[aie];
		
			for(int i = 0; i < modEntry.m_Timers.Length; ++i)
			{
				modEntry.m_Timers[i] -= Time.deltaTime;
				if (modEntry.m_Timers[i] <= 0.0f)
				{
					modEntry.m_Mods.AddModifier(m_Modifiers[i], m_uid);						
					// Re-arms at 95% of the timeout: timeout 10 with the timer at -0.02 gives
					// -0.02 + 9.5 = 9.48.
					modEntry.m_Timers[i] += m_Modifiers[i].m_TimeOut * 0.95f;
				}
			}
		}
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		RemoveModifiers(aie);		
	
		if (m_EndModifiers != null &&
		    m_EndModifiers.Length > 0)
		{
			Modifiers mods = aie.GetComponent<Modifiers>();
			if (mods != null)
			{
				mods.AddModifiers(m_EndModifiers, 0);
			}
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		RemoveModifiers(aie);

		if (m_CancelModifiers != null &&
		    m_CancelModifiers.Length > 0)
		{
			Modifiers mods = aie.GetComponent<Modifiers>();
			if (mods != null)
			{
				mods.AddModifiers(m_CancelModifiers, 0);
			}
		}
	}

	void RemoveModifiers(AIEntity aie)
	{
		if (m_ModTimers.ContainsKey(aie))
		{
			AIEntityEntry modEntry = m_ModTimers[aie];
			
			for(int i = 0; i < modEntry.m_Timers.Length; ++i)
			{
				modEntry.m_Mods.RemoveModifier(m_Modifiers[i].m_Type, m_uid);
			}
			m_ModTimers.Remove(aie);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
}
