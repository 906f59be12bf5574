using UnityEngine;

// Extension for awarding money on interaction ONLY to Assassin agents (I.e. is an interactable object that merely a
// thief can gain money from)
public class BI_GiveTheifMoney : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	public TriggerTime m_TriggerTime;			// Change when to trigger
	
	float m_LastTimeTriggered;					// Time since last trigger
	float m_TimeBetweenTriggers = 600.0f;		// Time buffer between triggers

    float m_Progression0_MinAmount = 700.0f;     // Amount of money to give before any progression has occured
    float m_Progression0_MaxAmount = 900.0f;     // Amount of money to give before any progression has occured
    float m_Progression1_MinAmount = 3000.0f;    // Amount of money to give after a substantial amount of progression has occured
    float m_Progression1_MaxAmount = 5000.0f;    // Amount of money to give after a substantial amount of progression has occured

	public enum TriggerTime       // When to give the money
	{
		start,
		cancel,
		end
	}
	
	/// <summary>
	/// Re-runs Awake on every instance so the cooldown is cleared after a load.
	/// </summary>
	public static void ResetAllForGameLoad()
	{
		BI_GiveTheifMoney[] bimones = FindObjectsOfType<BI_GiveTheifMoney>();
		foreach (BI_GiveTheifMoney bimon in bimones)
		{
			bimon.Awake ();
		}		
	}

	void Awake()
	{
		m_LastTimeTriggered = -m_TimeBetweenTriggers;
	}

	void Start()
	{
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.start)
		{
			GiveMoney(aie);
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.end)
		{
			GiveMoney(aie);
		}		
	}

	public void InteractionCancel(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.cancel)
		{
			GiveMoney(aie);
		}		
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
	
	// Give money to an agent ONLY if the agent is an assassin.
	void GiveMoney(AIEntity aie)
	{
        if (!this.enabled) return;
		if (aie is AgentAI)
		{		
			AgentAI agent = aie as AgentAI;
		
			// Only Assassin-class agents with a positive steal modifier qualify; any other entity
			// gets nothing and does not use up the cooldown.
			if (agent.GetClass() == AgentAI.AgentClass.Assassin)
			{
				// Check modifiers
				float moneyStealAmtModifier = agent.m_Modifiers.GetModifierAdditive(ModifierType.ThiefMoneyStealAmount);
				
				// Check to give money
				if (moneyStealAmtModifier > 0)
				{	
					// The cooldown is shared by every qualifying agent on this object.
					if (Time.time-m_LastTimeTriggered > m_TimeBetweenTriggers)
					{
						m_LastTimeTriggered = Time.time;

                        float progression = ProgressionManager.progression;

                        // Calculate the amount of money to apply
                        float moneyToGive = (Mathf.Lerp(  // lerp between the min and max progression values for this class...
                                    Mathf.Lerp(m_Progression0_MinAmount, m_Progression1_MinAmount, progression),
                                    Mathf.Lerp(m_Progression0_MaxAmount, m_Progression1_MaxAmount, progression),
                                    Random.value                       // ...with the result random beween the min and max					   
                        ));

						// The amount is scaled by the modifier, e.g. 800 × 1.5 = 1200.
						Manager.GetMoneyManager().OffsetFunds(moneyToGive * moneyStealAmtModifier, true);
					}
				}
			}	
		}
	}

}
