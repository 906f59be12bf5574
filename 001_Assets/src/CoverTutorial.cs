/*
 * Walks the player through selecting their agent and then moving the first agent into cover near a
 * chosen spot. A coroutine started on enable waits for the agent to spawn and finds the nearest
 * cover node once. After that it runs the selection check every frame, and runs the cover steps
 * only while an agent is selected. The selection check writes the cover state as well: it resets
 * it to showPointer whenever it prompts for or confirms selection, so the cover pointer is shown
 * again after reselection. The object deactivates itself on completion, or at once if no cover
 * node is found.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoverTutorial : TutorialBase
{
  enum CoverTutorialState
  {
    showPointer,
    waiting,
    complete
  }

  enum SelectAgentState
  {
    showAgentSelected,
    waitForAgentSelected,
    complete
  }

  [Multiline]
  public string m_Detail;

  [Tooltip("Designates approximate location of cover node. Nearest cover node to this location will be used for purpose of tutorial")]
  public Transform m_CoverLocation;

  public Sprite m_CoverNodeGraphic;
  public Sprite m_Click;
  public Sprite m_LeftMouse;

  public string m_PointerText = string.Empty;
  public float m_Range = 3f;

  CoverTutorialState m_CoverTutorialState;
  /// <summary>
  /// Starts as complete so the first check goes straight to testing whether any agent is selected.
  /// </summary>
  SelectAgentState m_SelectAgentState = SelectAgentState.complete;

  void OnEnable()
  {
    StartCoroutine(RunTutorial());
  }

  CoverNode GetNearestCoverLocation()
  {
    // Falls back to the first agent's own position when no cover location is assigned.
    Vector3 targetPos = (m_CoverLocation != null) ? m_CoverLocation.position : AgentAI.FirstAgentAi().transform.position;
    List<CoverNode> result = CoverManager.m_Spatial.Find(targetPos);
    CoverNode node = InputControl.FindNearestIPos(ref result, targetPos, 999999f);
    return node;
  }

  protected bool AgentFoundCoverNode(CoverNode coverNode)
  {
    // Being in cover counts only within m_Range of this node: with m_Range 3 and the agent in
    // cover 2.5 units away, this is true, and at 3.5 units it is false.
    bool retVal = (AgentAI.FirstAgentAi().IsInCover() && IsInRange(coverNode.GetPos()));
    return retVal;
  }
    
  IEnumerator RunTutorial()
  {
    m_CoverTutorialState = CoverTutorialState.showPointer;

    yield return this.WaitForAgentToSpawn();
    CoverNode nearestCoverNode = GetNearestCoverLocation();
    if (nearestCoverNode == null)
    {
      Debug.LogError("No cover nodes found near player, tutorial aborted");
      gameObject.SetActive(false);
      yield break;
    }

    while (m_CoverTutorialState != CoverTutorialState.complete)
    {
      if ( DoCheckAgentSelectedTute() )
      {
        DoMainTuteLogic(nearestCoverNode);
      }

      yield return null;
    }

    Debug.Log("Cover tutorial complete.");
    gameObject.SetActive(false);
  }

  void DoMainTuteLogic(CoverNode nearestCoverNode)
  {
    switch (m_CoverTutorialState)
    {
      case CoverTutorialState.showPointer:
        TutorialPointer.ShowPointer(PointerText, m_Click, Vector2.zero, nearestCoverNode.GetPos());
        // The off-screen pointer tracks the designated location transform, not the node itself.
        OffScreenPointer.Target = m_CoverLocation;

      if (string.IsNullOrEmpty(m_Detail) == false)
          TutorialDetail.Show(() => GetLoc(m_Detail));

        // Moving to waiting makes the pointer and detail setup run only once per showPointer
        // entry.
        m_CoverTutorialState = CoverTutorialState.waiting;
        break;

      case CoverTutorialState.waiting:
        if (AgentFoundCoverNode(nearestCoverNode))
        {
          m_CoverTutorialState = CoverTutorialState.complete;
        }
        break;

      case CoverTutorialState.complete:
        break;
    }
  }

  bool DoCheckAgentSelectedTute()
  {
    switch (m_SelectAgentState)
    {
      case SelectAgentState.showAgentSelected:
        // The selection prompt hides the cover detail text so only one instruction shows.
        TutorialPointer.ShowPointer(() => GetLoc("TUTE_AGENT_SELECT_02"), m_LeftMouse, AgentAI.FirstAgentAi().m_BoneHead);
        OffScreenPointer.Target = AgentAI.FirstAgentAi().m_BoneHead;
        m_SelectAgentState = SelectAgentState.waitForAgentSelected;
        TutorialDetail.Hide();
        break;

      case SelectAgentState.waitForAgentSelected:
        if (AgentAI.FirstSelectedAgentAi() != null)
        {
          m_SelectAgentState = SelectAgentState.complete;
          // When selection completes, this call returns true, so the cover pointer is shown in the
          // same frame.
          m_CoverTutorialState = CoverTutorialState.showPointer;
        }
        break;

      case SelectAgentState.complete:
        // Losing selection sends the flow back to prompting, and this call returns false.
        if (AgentAI.FirstSelectedAgentAi() == null)
        {
          m_SelectAgentState = SelectAgentState.showAgentSelected;
          m_CoverTutorialState = CoverTutorialState.showPointer;
        }
        break;
    }

    return m_SelectAgentState == SelectAgentState.complete;
  }

  String PointerText()
  {
    string retVal = string.Empty;
    // An empty key yields empty text without a localization lookup.
    if (!string.IsNullOrEmpty(m_PointerText))
      retVal = GetLoc(m_PointerText);

    return retVal;
  }

  bool IsInRange(Vector3 pos)
  {
    // Plain Euclidean distance, inclusive of m_Range.
    return (AgentAI.FirstAgentAi().transform.position - pos).magnitude <= m_Range;
  }
}
