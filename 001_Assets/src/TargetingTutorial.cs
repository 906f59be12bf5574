using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;


/// <summary>
/// Teaches aiming and firing. After an agent spawns it draws the agent's weapon and picks the
/// nearest damageable entity as the target. Each frame, a select-agent check gates the main steps.
/// While no agent is selected it points at the first agent instead. The main steps show
/// instructions and point at the target's head, wait for combat or the target's death, hide the UI
/// after a delay, and then wait for the target to die. The object deactivates at the end, or when
/// no target is found.
/// </summary>
public class TargetingTutorial : TutorialBase {
  public Sprite m_TargetSprite;
  public Sprite m_LeftMouse;
  public string m_Instructions = "With your weapon drawn, target your enemies with the mouse, the fire using right mouse click";
  [Tooltip("Locates nearest entity to this point to use as target practice")]
  public Transform m_TargetLocation;

  public float m_MaxEnemyDistance = 100.0f;

  protected const float EnemyRescanTime = 0.1f; // rescan time for enemies once agents are spawned

  enum TutorialState
  {
    showInstructions,
    waitForCombat,
    waitToHideStuff,
    waitToComplete,
    complete
  };

  protected const float InstructionHideDelay = 1.0f;
  protected const float AquireTargetTimeout = 3.0f;

  float m_InstructionHideDelayTimer;

  TutorialState m_TutorialState;

  private enum SelectAgentState
  {
    showAgentSelected,
    waitForAgentSelected,
    complete
  }

  /// <summary>
  /// This starts as complete so that the main steps run at once if an agent is already selected.
  /// </summary>
  private SelectAgentState m_SelectAgentState = SelectAgentState.complete;

  private void OnEnable()
  {
    StartCoroutine(RunTutorial());
  }

  /// <summary>
  /// Collects damageable entities within m_MaxEnemyDistance of the target location, or of the first
  /// agent when no location is set. It sorts them nearest first and returns the closest, or null if
  /// there are none. Example: entities at 10 and 40 units give the one at 10.
  /// </summary>
  AIEntity GetTutorialTarget()
  {
    var _location = m_TargetLocation != null
      ? m_TargetLocation.position
      : AgentAI.FirstAgentAi(true).GetPosition();

    var proxies = AIWorld.Get().FindGroup(AIWorld.m_DamageableGroupIDMask, _location, m_MaxEnemyDistance);

    proxies.Sort(
        (UID t1, UID t2) => { return Utils.DistanceCompare(_location, t1.transform.position, t2.transform.position); }
    );

    return proxies.Count > 0 ? proxies.First().GetComponent<AIEntity>() : null;
  }

  IEnumerator RunTutorial()
  {
    m_TutorialState = TutorialState.showInstructions;
    m_SelectAgentState = SelectAgentState.complete;

    yield return this.WaitForAgentToSpawn();

    // The toggle is only called when no weapon is out, so a weapon that is already drawn is not
    // toggled.
    if (!(AgentAI.FirstAgentAi(true).HasWeaponOut()))
      AgentAI.FirstAgentAi(true).TogglePrimaryWeapon();

    var timeOut = new Utils.Timeout(AquireTargetTimeout);
    
    AIEntity nearestTarget;
    // The target is assigned inside the loop condition. The search is repeated every 0.1 seconds
    // for up to about 3 seconds, roughly 30 scans.
    while ((nearestTarget = GetTutorialTarget()) == null && !timeOut.TimedOut)
    {
      yield return new WaitForSeconds(EnemyRescanTime);
    }
    
    // Unity's object test also treats a target destroyed during the search as not found.
    if (!nearestTarget)
    {
      Debug.LogWarning("No target found for tutorial.");
      m_TutorialState = TutorialState.complete;
      gameObject.SetActive(false);
      yield break;
    }
    
    // The timer is set only here, so if a reselection restarts the steps, the hide countdown
    // carries on from whatever remains.
    m_InstructionHideDelayTimer = InstructionHideDelay;
    while (m_TutorialState != TutorialState.complete)
    {
      // The main steps only advance on frames when the select-agent check reports an agent
      // selected.
      if (DoCheckAgentSelectedTute())
      {
        DoMainTutorialLogic(nearestTarget);
      }
      yield return null;
    }

    Debug.Log("Targeting tutorial complete.");
    gameObject.SetActive(false);
  }

  void DoMainTutorialLogic(AIEntity _nearestTarget)
  {
    switch (m_TutorialState)
    {
      case TutorialState.showInstructions:
        if (!string.IsNullOrEmpty(m_Instructions))
          TutorialDetail.Show(m_Instructions, true);

        TutorialPointer.ShowPointer(m_TargetSprite, _nearestTarget.m_BoneHead);
        OffScreenPointer.Target = _nearestTarget.m_BoneHead;

        m_TutorialState = TutorialState.waitForCombat;
        break;

      case TutorialState.waitForCombat:
        // Entering combat, or losing or killing the target, moves on to hiding the instructions.
        if (AgentAI.FirstAgentAi(true).IsInCombat() || _nearestTarget == null || _nearestTarget.m_Dead)
        {
          m_TutorialState = TutorialState.waitToHideStuff;
        }
        break;

      case TutorialState.waitToHideStuff:
        // The countdown uses scaled frame time, so the 1-second delay is about 60 frames at 60
        // fps.
        m_InstructionHideDelayTimer -= Time.deltaTime;
        if (m_InstructionHideDelayTimer <= 0.0f)
        {
          TutorialDetail.Hide();
          TutorialPointer.Hide();
          m_TutorialState = TutorialState.waitToComplete;
        }
        break;

      case TutorialState.waitToComplete:
        if (_nearestTarget == null || _nearestTarget.m_Dead)
        {
          m_TutorialState = TutorialState.complete;
        }
        break;
      case TutorialState.complete:
        break;


    }
  }

  /// <summary>
  /// Steps a separate state machine for agent selection and returns true only when an agent is
  /// selected. Losing the selection sets it to point at the first agent and resets the main steps
  /// to showInstructions, so the target pointer and text are shown again after reselection. When an
  /// agent becomes selected, the method returns true in that same frame.
  /// </summary>
  private bool DoCheckAgentSelectedTute()
  {
    switch (m_SelectAgentState)
    {
      case SelectAgentState.showAgentSelected:
        TutorialPointer.ShowPointer(() => GetLoc("TUTE_AGENT_SELECT_02"), m_LeftMouse, AgentAI.FirstAgentAi(true).m_BoneHead);
        OffScreenPointer.Target = AgentAI.FirstAgentAi(true).m_BoneHead;
        m_SelectAgentState = SelectAgentState.waitForAgentSelected;
        break;

      case SelectAgentState.waitForAgentSelected:
        if (AgentAI.FirstSelectedAgentAi(true) != null)
        {
          TutorialPointer.Hide();
          m_SelectAgentState = SelectAgentState.complete;
          m_TutorialState = TutorialState.showInstructions;
        }
        break;

      case SelectAgentState.complete:
        if (AgentAI.FirstSelectedAgentAi(true) == null)
        {
          m_SelectAgentState = SelectAgentState.showAgentSelected;
          m_TutorialState = TutorialState.showInstructions;
        }
        break;
    }

    return m_SelectAgentState == SelectAgentState.complete;
  }

}
