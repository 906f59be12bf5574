/*
 * Waits until agents are within, or beyond, a set distance of a quest location, then activates
 * this object's children. Awake finds the watched entity and the location component by walking up
 * the transform hierarchy. PerformAction then reads the entity and the location and starts a
 * polling coroutine. The coroutine calls AgentInRange once its condition holds. The coroutine is
 * static and takes every setting as an argument, so changing the fields later does not affect a
 * wait that is already running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

[System.Serializable]
public class QWaitForAgentWithinDistance : QBase
{
    public QSelectLocation m_QSelectLocation;
    private IQ_GetAIEntity m_TargetGetAIE;
    private AIEntity m_AgentPtr;

    /// <summary>
    /// specific watches the single entity found in Awake, any succeeds when one agent meets the
    /// condition, and all needs every agent to meet it.
    /// </summary>
    public AgentsToCheck m_AgentsToCheck;
    public float m_Distance = 20.0f;
    /// <summary>
    /// When false, the test is reversed and agents must be farther away than m_Distance.
    /// </summary>
    public bool m_WithinDistance = true;

    public enum AgentsToCheck
    {
        specific,
        any,
        all
    }
    
    ///////////////////////////////////////////////////////////////////////////
	//	Constructor
	//
    public QWaitForAgentWithinDistance()
    {
        
    }

    ///////////////////////////////////////////////////////////////////////////
    //	ReactivateOnLoad (returns)	
    //  Allow this to be enabled when loaded.
	//
    protected override bool ReactivateOnLoad()
    {
        return gameObject.activeInHierarchy;
    }

    void Awake()
    {
        // see if we have specified a particular item already
        if (m_AgentsToCheck == AgentsToCheck.specific)
        {
            // if not, we are maybe a child of it
            Transform parent = this.transform;
            // Checks this object first and then each ancestor, stopping at the first one with
            // IQ_GetAIEntity or at the first QuestElement, which is checked but not passed.
            while (parent != null && m_TargetGetAIE == null)
            {
                m_TargetGetAIE = parent.gameObject.GetInterface<IQ_GetAIEntity>();
                if (m_TargetGetAIE != null || parent.GetComponent<QuestElement>() != null)
                    parent = null;
                else parent = parent.parent;
            }
        }

        if (m_QSelectLocation == null)
        {
            Transform parent = this.transform;
            // The loop ends once a location is found or the next parent is a QuestElement; each
            // pass reads the current object in the walk.
            while (parent != null && m_QSelectLocation == null)
            {
                if (m_QSelectLocation == null)
                    m_QSelectLocation = parent.GetComponent<QSelectLocation>();
                if (parent.parent != null && parent.parent.GetComponent<QuestElement>())
                    parent = null;
                else parent = parent.parent;
            }
        }
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // If no entity provider was found, m_AgentPtr stays null, so the specific branch in the
        // coroutine is skipped and every agent is checked.
        if (m_TargetGetAIE != null)
            m_AgentPtr = m_TargetGetAIE.GetAIEntity();

        if (gameObject.activeInHierarchy)
        {
            Location location = m_QSelectLocation.GetLocation();
            if (location != null)
            {
                StartCoroutine(CheckForAgentsWithinDistance(location.transform.position, m_AgentsToCheck, m_Distance, AgentInRange, m_WithinDistance, m_AgentPtr));
            }
        }
    }

    private void AgentInRange()
    {

        foreach (Transform child in transform)
        {
            if (child != null)
                child.gameObject.SetActive(true);
        }
    }

	public static IEnumerator CheckForAgentsWithinDistance(Vector3 pos, AgentsToCheck toCheck, float distance, System.Action successDelegate, bool withinDistance = true, AIEntity aie = null)
    {
        // Waits one frame before the first read of the agent list.
        yield return null;
		// Squares the range so it can be compared with sqrMagnitude without a square root, so 20
		// becomes 400.
		distance *= distance;
		bool done = false;
		List<AgentAI> agents = AgentAI.GetAgents();
		while (!done)
		{
			// Each check waits three seconds first, so the earliest success comes about three
			// seconds after the first frame.
			yield return new WaitForSeconds(3.0f);
			agents = AgentAI.GetAgents();
			// if specific, clear any other uses
			if (toCheck == AgentsToCheck.specific && aie != null)
			{
				agents.Clear();
				// An entity that is not an AgentAI leaves the list empty and ends the wait after
				// this pass, so the success delegate still runs.
				if (aie is AgentAI)
				{
					agents.Add(aie as AgentAI);
				}
				else
					done = true;
			}

			bool agentInRange = false;
			bool allAgentsInRange = true;
			foreach (AgentAI a in agents)
			{
				float pos2Distance = (pos - a.transform.position).sqrMagnitude;

				// Both comparisons are strict. With a limit of 400, an agent at offset (12, 0, 16)
				// has squared distance 144 + 256 = 400, so it counts as neither within nor beyond.
				if ((withinDistance && pos2Distance < distance) || (!withinDistance && pos2Distance > distance))
				{
					agentInRange = true;
				}
				else
				{
					allAgentsInRange = false;
				}
			}

			// With no agents, any keeps waiting, while all succeeds at once because
			// allAgentsInRange starts true.
			if ((toCheck == AgentsToCheck.any || toCheck == AgentsToCheck.specific) && agentInRange == true)
			{
				done = true;
			}
			else if (toCheck == AgentsToCheck.all && allAgentsInRange == true)
			{
				done = true;
			}
		}

        // All WaitFor locations do not turn off the GameObject
		successDelegate();
    }
}
