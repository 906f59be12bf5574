/*
 * Keeps a list of the AgentAI objects inside this trigger collider and turns enter and exit events
 * into virtual hooks for subclasses. The first agent to enter starts a coroutine that prunes
 * destroyed agents every 0.2 seconds, and the first reset pass empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AgentTrigger : MonoBehaviour
{
	protected readonly List<AgentAI> m_AgentsInTrigger = new List<AgentAI>();

	void Awake()
	{
		TriggerAwake();
	}

	protected virtual void TriggerAwake()
	{
		SaveGame.OnReset += OnReset;
	}

	protected virtual void OnTriggerDestroyed()
	{
		SaveGame.OnReset -= OnReset;
	}

	/// <summary>
	/// Called Destroy rather than OnDestroy, so Unity never calls it; OnDestroy below removes the
	/// reset subscription.
	/// </summary>
	void Destroy()
	{
		OnTriggerDestroyed();
	}

	void OnDestroy()
	{
		OnTriggerDestroyed();
	}

	void OnReset(int pass, bool lastPass)
	{
		if(pass == 0)
		{
			m_AgentsInTrigger.Clear();
		}
	}

	protected bool AgentsInTrigger()
	{
		return m_AgentsInTrigger.Count > 0;
	}

	protected bool AllAgentsInTrigger()
	{
		return AgentAI.GetAgents().Count == m_AgentsInTrigger.Count;
	}

	void OnTriggerEnter(Collider other)
	{
		AgentAI agentAIScript = other.GetComponent<AgentAI>();
		if (agentAIScript != null )
		{
			// The monitor starts only when an agent arrives in an empty trigger.
			bool wasEmpty = m_AgentsInTrigger.Count == 0;
			m_AgentsInTrigger.Add(agentAIScript);
			OnAgentEntered(agentAIScript);
			// This fires when the list count equals the total agent count from AgentAI.GetAgents.
			if (AllAgentsInTrigger())
			{
				OnAllAgentsEntered();				
			}

			if(wasEmpty)
			{
				StartCoroutine(MonitorAgentsRoutine());
			}
		}
	}

	IEnumerator MonitorAgentsRoutine()
	{
		while(true)
		{
			// Destroyed agents are gathered first and removed afterwards, because removing from a
			// list inside foreach throws.
			List<AgentAI> toClear = new List<AgentAI>();
			foreach(AgentAI I in m_AgentsInTrigger)
			{
				if(IsNull(I))
				{
					toClear.Add(I);
				}
			}
			foreach(AgentAI TC in toClear)
			{
				m_AgentsInTrigger.Remove(TC);
			}

			yield return new WaitForSeconds(0.2f);
		}
	}

	bool IsNull(AgentAI obj)
	{
		// Unity's overloaded == makes a destroyed AgentAI compare equal to null.
		return obj == null;
	}

	void OnTriggerExit(Collider other)
	{
		if (m_AgentsInTrigger.Count > 0)
		{
			// A collider without an AgentAI gives null here; Remove then changes nothing, but
			// OnAgentExit still receives null.
			AgentAI agentAIScript = other.GetComponent<AgentAI>();
			m_AgentsInTrigger.Remove(agentAIScript);
			OnAgentExit(agentAIScript);
			if (m_AgentsInTrigger.Count == 0)
			{
				OnAllAgentsExit();
			}
		}
	}

	public virtual void OnAgentEntered(AgentAI agentAi)
	{

	}

	public virtual void OnAllAgentsEntered()
	{

	}

	public virtual void OnAllAgentsExit()
	{

	}

	public virtual void OnAgentExit(AgentAI agentAi)
	{

	}
}
