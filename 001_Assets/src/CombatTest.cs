/*
 * Drives automated combat while a game is in progress. Each agent class selected in
 * m_IncludedAgents gets its own coroutine, which repeatedly waits for a conscious, locally
 * controlled agent of that class that is free to take input. It then picks a random target from
 * TargetedGroups within m_MaxRange and issues a SHOOT command through the input client. The agent
 * keeps that target until the target is no longer a living entity, the shooter loses
 * consciousness, or a random timeout expires. Each round ends with a one-second pause, and
 * disabling the component stops every routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CombatTest : MonoBehaviour
{
	public float m_MaxRange = 500f;

	public float m_TargetChangeTimeMin = 10f;

	public float m_TargetChangeTimeMax = 120f;

	[AgentMask]
	public int m_IncludedAgents = AgentAI.AllAgentsMask;

	protected static readonly GroupID[] TargetedGroups = new GroupID[7]
	{
		GroupID.Corporate,
		GroupID.CCTV,
		GroupID.Civs,
		GroupID.Eternals,
		GroupID.Gangs,
		GroupID.Police,
		GroupID.Russian
	};

	private void OnEnable()
	{
		DoTest();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	private void DoTest()
	{
		foreach (AgentAI.AgentClass item in AgentAI.AgentClassesFromMask(m_IncludedAgents))
		{
			StartCoroutine(AttackRoutine(item));
		}
	}

	/// <summary>
	/// An iterator cannot return a value, so the chosen agent comes back through _agentValue. The
	/// caller reads it only after yielding on this coroutine.
	/// </summary>
	private IEnumerator GetLocalAbledAgent(AgentAI.AgentClass _agentClass, ValueWrapper<AgentAI> _agentValue)
	{
		AgentAI agentAi = TestUtils.GetAgent(_agentClass, (AgentAI _agentAi) => _agentAi.m_Concious && _agentAi.IsLocallyControlled() && !_agentAi.m_IgnoreInput && !_agentAi.m_IsIgnoringInput && !_agentAi.InteractingWith(null));
		if ((bool)agentAi)
		{
			_agentValue.Value = agentAi;
			yield break;
		}
		// When no agent qualifies yet, this polls the same predicate until one does. The
		// assignment inside the lambda keeps the agent that passed the check.
		yield return this.WaitUntilTrue(() => (bool)(agentAi = TestUtils.GetAgent(_agentClass, (AgentAI _agentAi) => _agentAi.m_Concious && _agentAi.IsLocallyControlled() && !_agentAi.m_IgnoreInput && !_agentAi.m_IsIgnoringInput && !_agentAi.InteractingWith(null))));
		_agentValue.Value = agentAi;
	}

	private IEnumerator AttackRoutine(AgentAI.AgentClass _agentClass)
	{
		while (true)
		{
			if (Manager.Get().GameInProgress)
			{
				ValueWrapper<AgentAI> agentValue = new ValueWrapper<AgentAI>(null);
				yield return StartCoroutine(GetLocalAbledAgent(_agentClass, agentValue));
				if ((bool)agentValue.Value)
				{
					AgentAI agentAi = agentValue.Value;
					UID randomTarget = AIWorld.Get().GetRandomTarget(agentAi, TargetedGroups, m_MaxRange, 5);
					if (randomTarget == null)
					{
						Debug.LogFormat("Found no target for {0}", agentAi);
					}
					else
					{
						Debug.LogFormat("{0} shooting at {1}", agentAi.name, randomTarget.name);
						Manager.GetInputControl().m_Client.IssueNewCommand(new CommandData(agentAi.m_UID.GetID(), CommandID.SHOOT, randomTarget.GetID()));
						// With the defaults of 10 and 120, the shooter stays on one target for
						// somewhere between 10 and 120 seconds before choosing again.
						float waitTime = UnityEngine.Random.Range(m_TargetChangeTimeMin, m_TargetChangeTimeMax);
						Utils.Timeout timeout = new Utils.Timeout(waitTime, false);
						while (SrUtils.IsLivingEntity(randomTarget) && SrUtils.IsConciousAgent(agentAi) && !timeout.TimedOut)
						{
							yield return null;
						}
					}
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
