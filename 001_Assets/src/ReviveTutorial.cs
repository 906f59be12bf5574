/*
 * Guides the player through reviving the hacker agent. A coroutine starts on enable and steps a
 * state machine once per frame. It waits for the hacker to be unconscious but not dead, then
 * points at the agent nearest the hacker. Once an agent other than the hacker is selected, it
 * points at the hacker instead. It ends when the hacker is conscious again. If the hacker dies,
 * the state goes back to waiting, and if all other agents are deselected, it goes back to pointing
 * at agents. At the end the game object is deactivated, and TutorialBase's OnDisable then destroys
 * the pointer and detail UI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class ReviveTutorial : TutorialBase {

  public Sprite m_LeftMouse;
  public Sprite m_HealMouse;

  public string m_PointerTextReviveAgent = "Revive Agent";
  public string m_TextHackerFail = "Looks like your hacker has had a bad fall. Your agent isn't out yet. <HIGHLIGHT>Get one of your other agents to help the hacker back on their feet.</HIGHLIGHT>";
  public string m_TextAgentSelected = "Looks like your hacker has had a bad fall. Your agent isn't out yet. <HIGHLIGHT>Get one of your other agents to help the hacker back on their feet.</HIGHLIGHT>";
  public Vector3 m_RelayBeaconPointerOffset = new Vector3(0.0f, 1.0f, 0.0f);
  public Vector2 m_ScreenSpaceOffset = new Vector3(0.0f, 0.0f);

  enum TuteState
  {
    waitForHackerToFail,
    pointToAgents,
    waitForagentsToBeSelected,
    pointToFallenHacker,
    waitForHackerToBeHealed,
    finished
  }

  TuteState m_State;

  List<bool> m_AgentsHaveFastTraveled = new List<bool>();

  void OnEnable()
  {
    Init();
    StartCoroutine(RunTutorial());
  }

  void Init()
  {
    m_State = TuteState.waitForHackerToFail;
    m_AgentsHaveFastTraveled = new List<bool>();
    // One flag per agent class except NONE; this assumes the enum values run 0..N-1 so the
    // cast from the index matches each class.
    for (int i = 0; i < Enum.GetValues(typeof(AgentAI.AgentClass)).Length; ++i)
    {
      if ((AgentAI.AgentClass)i == AgentAI.AgentClass.NONE) continue;
      m_AgentsHaveFastTraveled.Add(false);
    }
  }

  IEnumerator RunTutorial()
  {
    while (m_State != TuteState.finished)
    {
      var hacker = AgentAI.GetAgent(AgentAI.AgentClass.Hacker);
      // This check runs before the switch, so a dead hacker cancels any step. The waiting state
      // only moves on when the hacker is down but not dead, so it stays there while the hacker is
      // dead.
      if (hacker != null && hacker.m_Dead)
      {
        m_State = TuteState.waitForHackerToFail;
      }
      switch (m_State)
      {
        case TuteState.waitForHackerToFail:
          if (hacker == null)
          {
            // With no hacker there is nobody to revive, so the tutorial ends straight away.
            m_State = TuteState.finished;
          }
          else if (!hacker.m_Concious && !hacker.m_Dead)
          {
            m_State = TuteState.pointToAgents;
          }

          break;
        case TuteState.pointToAgents:
          
          if (hacker.m_Dead)
          {
            m_State = TuteState.waitForHackerToFail;
            break;
          }
          // The pointer and detail panel are set up in this one frame, and later frames only poll
          // the selection.
          var agentToPoint = GetAgentClosestToHacker();

          TutorialPointer.ShowPointer(m_LeftMouse, agentToPoint.transform, Vector2.zero, m_RelayBeaconPointerOffset);
          OffScreenPointer.Target = agentToPoint.transform;

          TutorialDetail.Show(() => GetLoc(m_TextHackerFail));

          m_State = TuteState.waitForagentsToBeSelected;
          break;
        case TuteState.waitForagentsToBeSelected:
          if (AnyAgentsSelectedExceptHacker())
          {
            m_State = TuteState.pointToFallenHacker;
          }
          break;

        case TuteState.pointToFallenHacker:
          // If the player drops the selection of the other agents, the tutorial goes back to
          // pointing at the agents.
          if (!AnyAgentsSelectedExceptHacker())
            m_State = TuteState.pointToAgents;
          else if (hacker != null)
          {
            TutorialPointer.ShowPointer(() => GetLoc(m_PointerTextReviveAgent), m_HealMouse, hacker.transform, Vector2.zero, m_RelayBeaconPointerOffset);
            OffScreenPointer.Target = hacker.transform;
            m_State = TuteState.waitForHackerToBeHealed;
          }

          break;

        case TuteState.waitForHackerToBeHealed:
          // This is checked before the heal test, so deselecting the helper returns to pointing at
          // agents even while the hacker is still down.
          if (!AnyAgentsSelectedExceptHacker())
          {
            m_State = TuteState.pointToAgents;
          }
          else if (hacker != null && hacker.m_Concious)
          {
            m_State = TuteState.finished;
          }
          break;
      }

      yield return null;
    }

    Debug.Log("Weapon toggle tutorial complete.");
    // Deactivating the object fires TutorialBase.OnDisable, which destroys the UI this tutorial
    // fetched.
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Returns true when at least one selected agent is not the hacker, and false when the agent list
  /// is empty.
  /// </summary>
  bool AnyAgentsSelectedExceptHacker()
  {
    var agents = AgentAI.GetAgents();
    return agents.Any((s) =>
{
  return s.IsSelected() && s.GetClass() != AgentAI.AgentClass.Hacker;
});
  }

  /// <summary>
  /// Does a linear scan for the agent at the smallest straight-line distance from the hacker,
  /// skipping the hacker itself. Because the comparison is strict, the earlier agent wins a tie.
  /// Example: agents 3 and 5 units away give the 3-unit agent. If there is no hacker, or no other
  /// agent is closer than 99999.9 units, the result is FirstAgentAi(true).
  /// </summary>
  AgentAI GetAgentClosestToHacker()
  {
    var hacker = AgentAI.GetAgent(AgentAI.AgentClass.Hacker);

    var closestAgent = AgentAI.FirstAgentAi(true);
    if (hacker != null)
    {
      var agents = AgentAI.GetAgents();

      var dist = 99999.9f;

      foreach (var agent in agents)
      {
        if (agent == hacker)
          continue;

        var tDist = (agent.transform.position - hacker.transform.position).magnitude;
        if (tDist < dist)
        {
          dist = tDist;
          closestAgent = agent;
        }
      }

    }

    return closestAgent;
  }
}
