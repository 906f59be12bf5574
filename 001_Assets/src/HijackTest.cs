/*
 * Exercises hijacking and unhijacking with the Hacker agent class during a game. HijackTestRoutine
 * waits for a conscious, locally controlled hijacker and picks a random valid target from
 * TargetedGroups within m_MaxRange. It then activates AbilityHijack, clicks the target and waits
 * up to 30 seconds while both stay valid, pausing 3 to 5 seconds by default between attempts.
 * UnHijackTestRoutine runs in parallel, periodically releasing a random entity hijacked by that
 * agent through its AbilityUnHijack, and ends once no game is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.EventSystems;

public class HijackTest : MonoBehaviour
{
	public float m_MaxRange = 4000f;

	public float m_MinTestPeriod = 3f;

	public float m_MaxTestPeriod = 5f;

	protected AgentAI.AgentClass m_AgentClass = AgentAI.AgentClass.Hacker;

	protected static readonly GroupID[] TargetedGroups = new GroupID[6]
	{
		GroupID.Corporate,
		GroupID.Civs,
		GroupID.Eternals,
		GroupID.Gangs,
		GroupID.Police,
		GroupID.Russian
	};

	protected AgentAI Hijacker => AgentAI.GetAgent(m_AgentClass);

	private void OnEnable()
	{
		StartCoroutine(HijackTestRoutine());
		StartCoroutine(UnHijackTestRoutine());
	}

	private IEnumerator HijackTestRoutine()
	{
		yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);
		// Unlike the unhijack routine, this loop never exits: between games it skips the attempt
		// and keeps sleeping.
		while (true)
		{
			if (Manager.Get().GameInProgress)
			{
				yield return this.WaitUntilTrue(() => (bool)TestUtils.GetAgent(m_AgentClass, ValidHijacker));
				AgentAI agentAi = AgentAI.GetAgent(m_AgentClass);
				AbilityHijack hijackAbility = agentAi.GetAbilities().GetAbility<AbilityHijack>();
				AIEntity randomTarget = GetRandomTarget(agentAi);
				if (randomTarget == null)
				{
					Debug.LogFormat("Found no target for {0}", agentAi);
				}
				else
				{
					Debug.LogFormat("{0} hijacking {1}", agentAi.name, randomTarget.name);
					Manager.GetInputControl().ActivateAbility(agentAi.m_UID.GetID(), hijackAbility.GetID());
					Manager.GetInputControl().ClickEntity(PointerEventData.InputButton.Left, randomTarget.Selectable);
					Utils.Timeout timeout = new Utils.Timeout(30.0, true);
					// The wait ends early when the hijacker or the target stops being valid, or
					// after 30 seconds. The log below reports only success.
					while (ValidHijacker(agentAi) && AbilityHijack.ValidHijackTarget(randomTarget, agentAi) && !timeout.TimedOut)
					{
						yield return null;
					}
					if ((bool)randomTarget && randomTarget.Hijacked)
					{
						Debug.LogFormat("{0} has been hijakced", randomTarget.name);
					}
				}
			}
			yield return this.WaitForSeconds(UnityEngine.Random.Range(m_MinTestPeriod, m_MaxTestPeriod), true);
		}
	}

	private IEnumerator UnHijackTestRoutine()
	{
		yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);
		while (Manager.Get().GameInProgress)
		{
			yield return this.WaitUntilTrue(() => (bool)TestUtils.GetAgent(AgentAI.AgentClass.Hacker, ValidHijacker));
			AgentAI agentAi = AgentAI.GetAgent(m_AgentClass);
			AIEntity hijackedEntity = GetRandomHijackedEntity(agentAi);
			if (hijackedEntity == null)
			{
				Debug.LogFormat("{0} has no hijacked entities", agentAi);
			}
			else
			{
				AbilityUnHijack unhijackAbility = hijackedEntity.GetAbilities().GetAbility<AbilityUnHijack>();
				Manager.GetInputControl().ActivateAbility(hijackedEntity.m_UID.GetID(), unhijackAbility.GetID());
			}
			// The int overload of Random.Range excludes the upper bound, so the pause is a whole
			// number of seconds from 10 to 19.
			yield return this.WaitForSeconds(UnityEngine.Random.Range(10, 20), true);
		}
	}

	private bool ValidHijacker(AgentAI _agentAi)
	{
		return (bool)_agentAi && _agentAi.IsLocallyControlled() && _agentAi.m_Concious;
	}

	private AIEntity GetRandomTarget(AgentAI _agentAi)
	{
		// The passed agent only supplies the search centre; each candidate's validity is checked
		// against Hijacker.
		List<UID> list = AIWorld.Get().FindMask(TargetedGroups, _agentAi.GetPosition(), m_MaxRange, (UID _uid) => AbilityHijack.ValidHijackTarget(_uid, Hijacker), false);
		if (!list.Any())
		{
			return null;
		}
		return list.RandomElement().GetComponent<AIEntity>();
	}

	/// <summary>
	/// Only entities hijacked by this agent that also carry AbilityUnHijack qualify, so the caller
	/// can use that ability directly. Returns null when none qualify.
	/// </summary>
	private AIEntity GetRandomHijackedEntity(AgentAI _agentAi)
	{
		List<AIEntity> list = (from _aiEntity in AIWorld.Get().GetLocalControlledHijackedEntities()
			where _aiEntity.IsHijackedBy(_agentAi) && _aiEntity.GetAbilities().GetAbility<AbilityUnHijack>() != null
			select _aiEntity).ToList();
		if (list.Any())
		{
			return list.RandomElement();
		}
		return null;
	}

	public void OnDisable()
	{
		StopAllCoroutines();
	}
}
