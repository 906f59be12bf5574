using UnityEngine;


// Extension for awarding money on interaction
public class BI_GiveMoney : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	public TriggerTime m_TriggerTime;					// Change when to trigger
	
	float m_LastTimeTriggered;							// Time since last trigger
	float m_TimeBetweenTriggers = 600.0f;				// Time buffer between triggers

    float m_Progression0_MinAmount = 600.0f;            // Amount of money to give before any progression has occured (min)
	float m_Progression0_MaxAmount = 900.0f;			// Amount of money to give before any progression has occured (max)
    float m_Progression1_MinAmount = 2000.0f;           // Amount of money to give after a substantial amount of progression has occured (min)
	float m_Progression1_MaxAmount = 4000.0f;			// Amount of money to give after a substantial amount of progression has occured (max)

	float m_AmountStepValue = 20.0f;                    // Give money in granularity of this step value
	
	public enum TriggerTime       // When to give the money
	{
		start,
		cancel,
		end
	}
	
	/// <summary>
	/// Re-running Awake on every instance clears the cooldown so money can be given right after a
	/// load.
	/// </summary>
	public static void ResetAllForGameLoad()
	{
		BI_GiveMoney[] bimones = FindObjectsOfType<BI_GiveMoney>();
		foreach (BI_GiveMoney bimon in bimones)
		{
			bimon.Awake ();
		}		
	}

	void Awake()
	{
		// Sets the last trigger one full buffer back so the first payout is not blocked by the 600
		// second cooldown.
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
		GiveMoney();
	}
	
	// Give money when an agent interacts
	void GiveMoney(AIEntity aie)
	{
        // A disabled component gives nothing, but the callbacks still reach it.
        if (!this.enabled)
            return;

		if (aie is AgentAI)
		{
			GiveMoney ();
		}
	}
	
	void GiveMoney()
	{		
	   // Only one payout per 600 seconds per object, shared by all agents and by the
	   // non-interactive path.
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
		   
		// Round off the money to ge to conform to grid size
		moneyToGive = Mathf.RoundToInt(moneyToGive / m_AmountStepValue) * m_AmountStepValue;
		   
		Manager.GetMoneyManager().OffsetFunds(moneyToGive, true);
	   }
	}

}
