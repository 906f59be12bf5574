/*
 * Decides at interaction start whether an entity's interaction will fail; if so, it cancels the
 * interaction partway and raises OnBIFail. IChanceToFail components on this GameObject decide the
 * outcome, and without any, the entity's stored random value is compared with m_ChanceToFail. A
 * planned failure is stored per entity UID with a fail point drawn between m_MinTime and
 * m_MaxTime. InteractionLogic cancels once the timer percentage drops to that point, and
 * InteractionCancel then reports it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BI_ChanceToFail : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, UIEntityInfo.IInfoProvider
{
    public delegate void OnBIFailDelegate(AIEntity aie, IChanceToFail cause);

    public interface IChanceToFail
    {
        float GetChanceToFail(AIEntity aie, float baseChanceToFail = 1.0f);
        bool Fail(AIEntity aie, float baseChanceToFail);
    }

    public class InteractionFailure
    {
        public AIEntity m_FailedEntity;
        public float m_FailTime;
        public IChanceToFail m_FailureCause;
        public bool m_DoFailure;

        public InteractionFailure(AIEntity failedEntity, float failTime, IChanceToFail failureCause)
        {
            m_DoFailure = false;
            m_FailedEntity = failedEntity;
            m_FailTime = failTime;
            m_FailureCause = failureCause;
        }
    }
    
    public float                        m_ChanceToFail      = 0.7f;
    public float                        m_MinTime           = 0.15f;
    public float                        m_MaxTime           = 0.75f;

    public event OnBIFailDelegate       OnBIFail;

    private IChanceToFail[]             m_ChanceToFailChecks;
    private BasicInteractable           m_bi;

    private Dictionary<uint, InteractionFailure> m_InteractionFailures = new Dictionary<uint, InteractionFailure>();
    
	private void Awake()
    {
        m_bi = GetComponent<BasicInteractable>();
        // The order of this array sets both the chaining order in GetChanceToFail and which check
        // is reported as the cause in Fail.
        m_ChanceToFailChecks = gameObject.GetInterfaces<IChanceToFail>();
	}

    private float GetChanceToFail(AIEntity aie)
    {
        if (m_ChanceToFailChecks != null && m_ChanceToFailChecks.Length > 0)
        {
            // Each check receives the previous result as its base, so modifiers compound: from
            // 0.7, a check that halves its input followed by one that adds 0.1 gives 0.45.
            float chance = m_ChanceToFail;
            foreach (IChanceToFail b in m_ChanceToFailChecks)
                chance = b.GetChanceToFail(aie, chance);
            return chance;
        }
        return m_ChanceToFail;
    }

    // Basic Interactable functions
    public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

    public void InteractionStart(AIEntity aie)
    {
        // Clears an entry left from this entity's earlier interaction, which also stops the Add
        // below from throwing on a duplicate key.
        RemoveFromTOFailList(aie);

        IChanceToFail failCause;
        if (Fail(aie, out failCause))
        {
            // Compared with GetTimerPercentage in InteractionLogic: with a draw of 0.4, the cancel
            // fires on the first tick at or below 0.4.
            float failTime = aie.RandomRange(m_MinTime, m_MaxTime);

            m_InteractionFailures.Add(GetKey(aie), new InteractionFailure(aie, failTime, failCause));
        }
    }

    private bool Fail(AIEntity aie, out IChanceToFail failCause)
    {
        failCause = null;
        if (m_ChanceToFailChecks != null && m_ChanceToFailChecks.Length > 0)
        {
            foreach (IChanceToFail b in m_ChanceToFailChecks)
            {
                // Each check gets the unchained m_ChanceToFail, and the first check that reports
                // failure becomes the cause; later checks are not consulted.
                if (b.Fail(aie, m_ChanceToFail))
                {
                    failCause = b;
                    return true;
                }
            }
        }
        else
        {
            // Uses the entity's stored random value rather than a fresh roll, so repeated checks
            // give the same answer while that value is unchanged.
            float failValue = aie.m_RandomFailValue;
            if (DebugOptions.ms_DebugNetEnabled)
            {
                Debug.Log(aie + " BI_ChanceToFail: Check Fail Probability fail " + failValue + " chance " + m_ChanceToFail);
            }
            if (failValue < m_ChanceToFail)
            {
                return true;
            }
        }
        return false;
    }

    public void InteractionLogic(AIEntity aie)
    {
        InteractionFailure interactionFailure;
        if (m_InteractionFailures.TryGetValue(GetKey(aie), out interactionFailure))
        {
            // m_DoFailure is set before Cancel so that InteractionCancel raises OnBIFail for this
            // entity, while a cancel from any other cause finds it false and raises nothing. It
            // also stops repeated cancels on later ticks.
            if (interactionFailure.m_DoFailure == false && m_bi.GetTimerPercentage(aie) <= interactionFailure.m_FailTime)
            {
                interactionFailure.m_DoFailure = true;
                m_bi.Cancel(aie);
            }
        }
    }

    public void InteractionEnd(AIEntity aie) 
    {
        RemoveFromTOFailList(aie);
    }

    protected InteractionFailure GetAiInteractionFailure(AIEntity aie)
    {
        InteractionFailure iFailure;
        return m_InteractionFailures.TryGetValue(GetKey(aie), out iFailure) ? iFailure : null;
    }

    private static uint GetKey(AIEntity aie)
    {
        return aie.m_UID.GetID();
    }

    public void InteractionCancel(AIEntity aie) 
    {
        // Fetched before RemoveFromTOFailList deletes the entry, because DoFail still needs it.
        InteractionFailure iFailure = GetAiInteractionFailure(aie);

        RemoveFromTOFailList(aie);

        if (iFailure != null)
        {
            DoFail(aie, iFailure);
        }
    }

    private void RemoveFromTOFailList(AIEntity aie)
    {
        uint key = GetKey(aie);
        if (m_InteractionFailures.ContainsKey(key))
        {
            m_InteractionFailures.Remove(key);
        }
    }

    private void DoFail(AIEntity aie, InteractionFailure interactionFailure) 
    {
        if (interactionFailure.m_DoFailure)
        {
            if (OnBIFail != null)
                OnBIFail(aie, interactionFailure.m_FailureCause);
        }   
    }

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void  ApplyNonInteractive()
	{
	}

    // UIEntityInfo interface methods
    public string GetDescription()
    {
        return string.Empty;
    }

    public string GetSummary()
    {
        var aiEntities = AgentAI.GetAgents().Cast<AIEntity>().ToList();
        aiEntities.AddRange(Manager.GetAIWorld().GetHijackedEntities());

        string summaryText = TextManager.GetLoc("SUMMARY_SUCCESS_CHANCE") + "\n";
        foreach (AIEntity aie in aiEntities)
        {
            // Uses the chained chance, so a fail chance of 0.3 is shown as 0.7 success.
            float chanceToSucceed = 1.0f - GetChanceToFail(aie);
            string chanceToSucceedStr = string.Format(TextManager.GetLoc("SUMMARY_SUCCESS_CHANCE_0"), aie.GetName());
            chanceToSucceedStr += string.Format(TextManager.GetLoc("SUMMARY_SUCCESS_CHANCE_1"), chanceToSucceed);
            Utils.AddUniqueLine(ref summaryText, chanceToSucceedStr);
        }
        return TextManager.GenericFiltering(summaryText);
    }

    public int GetOrderOffset()
    {
        return 0;
    }
}
