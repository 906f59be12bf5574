/*
 * Teaches an assassination on a nearby target. After the first agent's HUD appears, it picks the
 * damageable entity nearest m_MovePos (or nearest the first agent) and steps through selecting
 * that agent, drawing a pistol and killing the target. One coroutine runs the TuteState machine
 * once per frame. Deselecting the agent during the pistol or assassinate step sends it back to the
 * first step. After each frame's step, if the machine is not finished and the target is gone or
 * dead, the tutorial ends with the killed-without-assassination text.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class BackstabTutorial : TutorialBase
{
	public Sprite m_LeftMouse;
	public Sprite m_RightMouse;
	public Sprite m_BackstabMouse;

	[Tooltip("Locates nearest entity to this point to use as target practice")]
	public Transform m_MovePos;

	/// <summary>
	/// Current step of the coroutine; reset on each enable.
	/// </summary>
	private TuteState m_State;
	private string m_TextAssassinate = "TUTE_ASSASSINATE_03";
	private string m_TextAfter = "TUTE_ASSASSINATE_05";
	private string m_TextKilledWithoutAssassination = "TUTE_ASSASSINATE_04";
	/// <summary>
	/// World-space offset added to the pointers on the agent and on the target.
	/// </summary>
	public Vector3 m_RelayBeaconPointerOffset = new Vector3(0.0f, 1.0f, 0.0f);
	public Vector2 m_ScreenSpaceOffset = new Vector3(0.0f, 0.0f);

	private enum TuteState
	{
		selectAnAgentPointer,
		waitToSelectAnAgent,
		showSelectPistol,
		waitForPistolSelected,
		showAssassinatePointer,
		waitToAssassinate,
		assassinationSuccess,
		finished
	}


	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	IEnumerator RunTutorial()
	{
		m_State = TuteState.selectAnAgentPointer;

		//Wait for agent hud
		while (AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass()) == null)
			yield return null;
		
		
		AIEntity nearestTarget = null;
		// Polls ten times a second until an entity lies within the search radius; that same target
		// is kept for the whole tutorial.
		while ((nearestTarget = GetTutorialTarget()) == null)
			yield return new WaitForSeconds(0.1f);
			
		AgentAI agent = null;
		while (m_State != TuteState.finished)
		{
			List<AgentAI> agents = AgentAI.GetAgents();
			InputControl ic = Manager.GetInputControl();

			switch (m_State)
			{
				case TuteState.selectAnAgentPointer:
					{
						// Read again each time this step runs, so after a reselection loop it
						// holds the current first agent.
						agent = AgentAI.FirstAgentAi(true);
						TutorialPointer.ShowPointer(m_LeftMouse, agent.transform, Vector2.zero, m_RelayBeaconPointerOffset);
						OffScreenPointer.Target = agent.transform;
						TutorialDetail.Show(() => GetLoc("TUTE_ASSASSINATE_01"));
						m_State = TuteState.waitToSelectAnAgent;
					}
					break;

				case TuteState.waitToSelectAnAgent:
					{
						//Test for player selection of agent 
						if (agent.IsSelected())
							m_State = TuteState.showSelectPistol;
					}
					break;

				case TuteState.showSelectPistol:
					{
					TutorialPointer.ShowPointerAtRect(()=>GetLoc("TUTE_BACKSTAB_EQUIP_WEAPON_01"), null, AgentHudUi.GetAgentHudUi(agent.GetClass()).WeaponButton.transform as RectTransform, Vector2.zero);
						OffScreenPointer.Target = AgentHudUi.GetAgentHudUi(agent.GetClass()).WeaponButton.gameObject.transform;
						m_State = TuteState.waitForPistolSelected;
					}
					break;

				case TuteState.waitForPistolSelected:
					{
						// Checked before the pistol, so a deselected agent restarts at the
						// selection pointer.
						if (!agent.IsSelected())
						{
							m_State = TuteState.selectAnAgentPointer;
						}
						else  if (agent.m_Weapons.HasPistolOut())
						{
							m_State = TuteState.showAssassinatePointer;
						}
					}
					break;

				case TuteState.showAssassinatePointer:
					{
							TutorialPointer.ShowPointer(()=>TextManager.GetLoc("TUTE_ASSASSINATE_02"), m_BackstabMouse, nearestTarget.transform, Vector2.zero, m_RelayBeaconPointerOffset);
							OffScreenPointer.Target = nearestTarget.transform;
							TutorialDetail.Show(()=>GetLoc(m_TextAssassinate));
							m_State = TuteState.waitToAssassinate;
					}
					break;

				case TuteState.waitToAssassinate:
					{
						if (!agent.IsSelected())
							m_State = TuteState.selectAnAgentPointer;
							
						// A death seen here sets finished, so the check after the switch is
						// skipped and the success text stays; a death noticed in any earlier step
						// gets the failure text instead.
						if (nearestTarget.m_Dead)
						{
							TutorialPointer.Hide();
							Manager.Destroy(OffScreenPointer.gameObject);
							TutorialDetail.Show(()=>GetLoc(m_TextAfter));
							m_State = TuteState.finished;
						}
					}
					break;
				
				case TuteState.finished:
					break;
			}

			if (m_State != TuteState.finished)
			{
				// The null test also catches a destroyed target, since Unity objects compare equal
				// to null once destroyed.
				if (nearestTarget == null || nearestTarget.m_Dead)
				{
						TutorialDetail.Show(()=>GetLoc(m_TextKilledWithoutAssassination));
						m_State = TuteState.finished;
				}
			}

			yield return null;
		}


		gameObject.SetActive(false);
	}

	private bool SelectedAgentHasWeaponOut()
	{
		List<AIEntity> entities = Manager.GetInputControl().GetPlayerSelectedEntities(false);
		
		return entities.Any(a => a.HasWeaponOut());
	}

	private bool PlayerArrived(Vector3 pos, float dist)
	{
		List<AgentAI> agents = AgentAI.GetAgents();
		foreach (AgentAI agent in agents)
		{
			if ( (agent.transform.position - pos).magnitude < dist)
				return true;
		}

		return false;
	}

	private static AgentHudUi GetAgentHudUi()
	{
		return AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass());
	}

	private AIEntity GetTutorialTarget()
	{
		// The search centre falls back to the first agent when no m_MovePos is assigned.
		Vector3 pos = (m_MovePos != null) ? m_MovePos.position : AgentAI.FirstAgentAi(true).GetPosition();

		// Returns each damageable entity within 5 units of that centre.
		List<UID> entities = AIWorld.Get().FindGroup( AIWorld.m_DamageableGroupIDMask, pos, 5.0f, null);

		// Sorting nearest first lets First() pick the closest; an empty list gives null, and the
		// caller keeps polling.
		entities.Sort((UID t1, UID t2) =>
						{
							return Utils.DistanceCompare(pos, t1.transform.position, t2.transform.position);
						});

		return (entities.Count > 0) ? entities.First().GetComponent<AIEntity>() : null;
	}

	private AgentAI GetAgentClosestToPoint(Vector3 pos)
	{
		AgentAI bestAgent = AgentAI.FirstAgentAi(true);
		List<AgentAI> agents = AgentAI.GetAgents();
		float dist = 99999.9f;

		foreach (AgentAI agent in agents)
		{
			float agentDist = (agent.transform.position - pos).magnitude;
			if (agentDist < dist)
			{
				dist = agentDist;
				bestAgent = agent;
			}
		}

		return bestAgent;
	}
}
