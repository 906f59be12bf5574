/*
 * Teaches the fast travel terminal as a state machine run by a coroutine started on enable. It
 * points at the relay beacon and waits until the beacon is selected. It then points at the entity
 * info panel and waits until every present agent has ended up near the beacon. Deselecting the
 * beacon during that wait goes back to pointing at it. The per-class flags are rebuilt on each
 * enable, so progress restarts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Instructs player on usage of the fast travel terminal
/// </summary>
public class FastTravellTutorial : TutorialBase
{
  enum TuteState
  {
    pointToSelectRelayBeacon,
    waitToSelectRelayBeacon,
    pointToPanel,
    waitToTeleport,
    finished
  };

  public string m_Instructions = "Hmmm... lets have a closer look at the terminal and see whats going on here.";

  public BasicInteractable m_TargetRelayBeacon;
  public Sprite m_LeftMouse;

  public Vector3 m_RelayBeaconPointerOffset = new Vector3(0f, 1f, 0f);
  public Vector2 m_ScreenSpaceOffset = new Vector3(0f, 0f);

  TuteState m_State;
  /// <summary>
  /// Holds one flag per agent class, read and written by AllAgentsHaveTeleported using the enum
  /// value as the index.
  /// </summary>
  List<bool> m_AgentsHaveFastTraveled = new List<bool>();

  void OnEnable()
  {
    m_State = TuteState.pointToSelectRelayBeacon;

    m_AgentsHaveFastTraveled = new List<bool>();
    // Adds one false entry for each AgentClass value except NONE.
    for (int i = 0; i < Enum.GetValues( typeof(AgentAI.AgentClass)).Length; i++)
    {
      if (i != (int)AgentAI.AgentClass.NONE)
      {
        m_AgentsHaveFastTraveled.Add( false );
      }
    }

    StartCoroutine( RunTutorial() );
  }

  IEnumerator RunTutorial()
  {
    Selectable relayBeaconSelectable = m_TargetRelayBeacon.GetComponentInChildren<Selectable>();
    Transform t = GetUIPanel();

    while ( m_State != TuteState.finished )
    {
      switch ( m_State )
      {
        case TuteState.pointToSelectRelayBeacon:
          TutorialPointer.ShowPointer(m_LeftMouse, m_TargetRelayBeacon.transform, Vector2.zero, m_RelayBeaconPointerOffset );
          OffScreenPointer.Target = m_TargetRelayBeacon.transform;
          TutorialDetail.Show( () => GetLoc(m_Instructions) );
          m_State = TuteState.waitToSelectRelayBeacon;
          break;

        case TuteState.waitToSelectRelayBeacon:
          // Suspends the coroutine until the beacon's selectable reports selected.
          yield return this.WaitForBool( relayBeaconSelectable.IsSelected );
          m_State = TuteState.pointToPanel;
          break;

        case TuteState.pointToPanel:
          TutorialPointer.ShowPointer(m_LeftMouse, t, m_ScreenSpaceOffset);
          OffScreenPointer.Target = t;
          TutorialDetail.Show( () => GetLoc(m_Instructions) );
          m_State = TuteState.waitToTeleport;
          break;

        case TuteState.waitToTeleport:
          // Deselection is handled before the completion check, so finishing in the same frame
          // still wins.
          if ( ! relayBeaconSelectable.IsSelected() )
          {
            m_State = TuteState.pointToSelectRelayBeacon;
          }
          
          if ( AllAgentsHaveTeleported() )
          {
            m_State = TuteState.finished;
          }
          break;

        case TuteState.finished:
          break;
      }
      yield return null;
    }

    Debug.Log("Weapon toggle tutorial complete.");
    gameObject.SetActive(false);
  }

  bool AllAgentsHaveTeleported()
  {
    bool retVal = true;
    // Returns true only if no present agent was unflagged when the call began. Agents found within
    // 3 units are flagged, but the call still returns false, so completion shows up on the next
    // frame. Example: with two agents both near the beacon, the first call flags both and returns
    // false, and the second returns true.
    for (int i = 0; i < Enum.GetValues(typeof(AgentAI.AgentClass)).Length; i++)
    {
      if (i != (int)AgentAI.AgentClass.NONE && !m_AgentsHaveFastTraveled[i] )
      {
        AgentAI agent = AgentAI.GetAgent((AgentAI.AgentClass)i);
        // Classes with no agent are skipped and do not block completion.
        if (agent != null)
        {
          retVal = false;

          float distance = (agent.transform.position - m_TargetRelayBeacon.transform.position).magnitude;
          if ( distance <= 3f )
          {
            m_AgentsHaveFastTraveled[i] = true;
          }
        }
      }
    }

    return retVal;
  }

  static Transform GetUIPanel()
  {
    return Manager.GetUIManager().m_EntityInfoPanelUi.transform;
  }
}
