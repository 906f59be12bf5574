/*
 * Walks the player through selecting the first agent, moving it to m_MoveToLocation and sprinting
 * it to m_SprintToLocation, using one coroutine that runs once per frame. Two state fields drive
 * it. m_TutorialState holds the main step. m_SelectAgentState, when not complete, takes over the
 * frame to prompt for selection again after the agent was deselected during the move or sprint
 * step. Those wait steps roll m_TutorialState back to the matching show step, so the pointer and
 * text come back once selection is restored. The sprint event only sets a flag, which is read
 * after the loop to pick an extra message.
 */
using UnityEngine;
using System.Collections;

public class AgentSelectionAndMoveTutorial : TutorialBase
{
	public Sprite m_LeftClick;
	public Sprite m_RightClick;
	public Sprite m_RightDouble;
	
	public string m_DirectSelectionInstructions = "Left click directly on the agent to select.";
	public string m_MovementInstructions = "With agent selected, right click to move to location";
	public string m_SprintInstructions = "With agent selected, double right click to sprint to location";

	public Transform m_MoveToLocation;
	public Transform m_SprintToLocation;
	
	[Tooltip("How close does player have to be to have \"arrived\"")]
	public float m_ArriveDistance = 2.0f;

	/// <summary>
	/// Set by OnPlayerSprintEvent; stays false if the agent reached the sprint point without a
	/// sprint command.
	/// </summary>
	private bool m_PlayerSprinted = false;
	/// <summary>
	/// Starts as complete so the main steps run first; only the move and sprint waits switch it to
	/// showAgentSelected.
	/// </summary>
	private SelectAgentState m_SelectAgentState = SelectAgentState.complete;
	private TutorialState m_TutorialState;
	private enum SelectAgentState
	{
		showAgentSelected,
		waitForAgentSelected,
		complete
	}
	private enum TutorialState
	{
		showAgentSelected,
		waitForAgentSelected,
		showMovePointer,
		waitForAgentMove,
		showSprintPointer,
		waitForAgentSprint,
		finished
	}

	void OnEnable()
	{
		StartCoroutine(RunTutorial());
	}

	void OnPlayerSprintEvent()
	{
		m_PlayerSprinted = true;
	}
	
	/// <summary>
	/// Compares squared distances, which avoids a square root: with m_ArriveDistance 2 the limit is
	/// 4, so an agent 1.5 units away (2.25) has arrived and one 2 units away (4) has not.
	/// </summary>
	bool PlayerMovedToDestination()
	{
		return (AgentAI.FirstAgentAi(true).GetPosition() - m_MoveToLocation.position).sqrMagnitude < m_ArriveDistance * m_ArriveDistance;
	}	

	bool PlayerSprintedToDestination()
	{
		return (AgentAI.FirstAgentAi(true).GetPosition() - m_SprintToLocation.position).sqrMagnitude < m_ArriveDistance * m_ArriveDistance;
	}		
	
	IEnumerator RunTutorial()
	{
		// Reset on every enable so that a rerun starts from the first step.
		m_SelectAgentState = SelectAgentState.complete;
		m_TutorialState = TutorialState.showAgentSelected;
		m_PlayerSprinted = false;

		yield return this.WaitForAgentToSpawn();

		// The pointers below need the HUD for the first agent's class, which may appear some
		// frames after the agent spawns.
		while (AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi(true).GetClass()) == null)
			yield return null;

		// Without this, an agent that was already selected would pass the select step at once.
		Manager.GetInputControl().ClearSelection();

		while (m_TutorialState != TutorialState.finished)
		{
			if (m_SelectAgentState != SelectAgentState.complete)
			{
				switch (m_SelectAgentState)
				{
					case SelectAgentState.showAgentSelected:
								{
									TutorialPointer.ShowPointer(() => GetLoc("TUTE_AGENT_SELECT_02"), m_LeftClick, AgentAI.FirstAgentAi(true).m_BoneHead, Vector2.zero, Vector3.zero);
									OffScreenPointer.Target = AgentAI.FirstAgentAi(true).m_BoneHead;
									m_SelectAgentState = SelectAgentState.waitForAgentSelected;
								}
								break;
		
					// Once any agent is selected, the sub-machine goes quiet and the next frame
					// resumes the main step.
					case SelectAgentState.waitForAgentSelected:
							{
								if (AgentAI.FirstSelectedAgentAi(true) != null)
									m_SelectAgentState = SelectAgentState.complete;
							}
							break;

				}
			}
			else
			{
				switch (m_TutorialState)
				{
                	case TutorialState.showAgentSelected:
                			{
                                TutorialDetail.Show(() => GetLoc(m_DirectSelectionInstructions));
				                TutorialPointer.ShowPointer(() => GetLoc("TUTE_AGENT_SELECT_02"), m_LeftClick, AgentAI.FirstAgentAi(true).m_BoneHead, Vector2.zero, Vector3.zero);
					            OffScreenPointer.Target = AgentAI.FirstAgentAi(true).m_BoneHead;
								m_TutorialState = TutorialState.waitForAgentSelected;
							}
							break;
		
					case TutorialState.waitForAgentSelected:
							{
								if (AgentAI.FirstSelectedAgentAi(true) != null)
									m_TutorialState = TutorialState.showMovePointer;
							}
							break;
				
					case TutorialState.showMovePointer:
                			{
                                TutorialPointer.ShowPointer(m_RightClick, m_MoveToLocation, Vector2.zero, Vector3.zero);
					            OffScreenPointer.Target = m_MoveToLocation;
                                TutorialDetail.Show(() => GetLoc(m_MovementInstructions));
								m_TutorialState = TutorialState.waitForAgentMove;
                            }
                            break;
				
					case TutorialState.waitForAgentMove:
							{
								// Losing selection mid-move hands control to the reselection
								// prompt and queues the move pointer to be shown again afterwards.
								if (AgentAI.FirstSelectedAgentAi(true) == null)
								{
									m_SelectAgentState = SelectAgentState.showAgentSelected;
									m_TutorialState = TutorialState.showMovePointer;
								}
								else
								{
									if (PlayerMovedToDestination())
										m_TutorialState = TutorialState.showSprintPointer;
								}
							}
							break;

					case TutorialState.showSprintPointer:
							{
								// The handler is attached when the sprint step is shown and
								// detached after the loop ends.
								Manager.GetInputControl().SprintEvent += OnPlayerSprintEvent;
								
					            TutorialPointer.ShowPointer(m_RightDouble, m_SprintToLocation, Vector2.zero, Vector3.zero);
					            OffScreenPointer.Target = m_SprintToLocation;
								TutorialDetail.Show(() => GetLoc(m_SprintInstructions));
								
								m_TutorialState = TutorialState.waitForAgentSprint;
							}
							break;
				
					case TutorialState.waitForAgentSprint:
							{
								if (AgentAI.FirstSelectedAgentAi(true) == null)
								{
									m_SelectAgentState = SelectAgentState.showAgentSelected;
									m_TutorialState = TutorialState.showSprintPointer;
								}
								else
								{
									// Arrival ends the loop whether or not a sprint was issued;
									// m_PlayerSprinted decides the follow-up.
									if (PlayerSprintedToDestination())
										m_TutorialState = TutorialState.finished;
								}
							}
							break;
			}
			}
			
			yield return null;
		}
		
		if (!m_PlayerSprinted)
		{
			// Shown for five seconds only when the returned text is non-empty; otherwise the
			// tutorial ends at once.
			string didntSprintProperly = GetLoc("TUTE_AGENT_SPRINT_02");
			if (!string.IsNullOrEmpty(didntSprintProperly))
			{
				TutorialDetail.Show(()=>didntSprintProperly);
				yield return new WaitForSeconds(5f);
			}
		}
		
		Manager.GetInputControl().SprintEvent-= OnPlayerSprintEvent;
		
		Debug.Log("AgentSelectionAndMoveTutorialComplete.");
		// Deactivating the GameObject stops this coroutine.
		gameObject.SetActive(false);
	}
}
