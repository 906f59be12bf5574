/*
 * Teaches group selection. It waits for the Support agent's HUD, points at that agent's portrait
 * until the Support agent is selected, then points at the Select All button until every agent is
 * selected, and then deactivates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectAllTutorial : TutorialBase {
  public Sprite m_LeftMouse;
  public string m_Instructions = "I've sent in your Support Agent. He is going to keep your agents working together as a team. He is there to make everyone else look good!";
  public string m_Instructions2 = "I have adjustd your comm system so you issue orders to all of your agents together.";

  private void OnEnable()
  {
    StartCoroutine(RunTutorial());
  }

  static string PointerText()
  {
    return TextManager.GetLoc("TUTE_SELECT_ALL_05");
  }

  IEnumerator RunTutorial()
  {
    // The HUD may not exist yet when the tutorial is enabled, so it is polled once a frame.
    while (GetAgentHudUi() == null)
    {
      yield return null;
    }

    var btn = GetAgentHudUi().m_AgentPortrait;
    if (btn == null)
    {
      Debug.LogError("Could not locate support portrait");
      gameObject.SetActive(false);
      yield break;
    }

    TutorialPointer.ShowPointer(() => GetLoc("TUTE_SELECT_ALL_03"), m_LeftMouse, btn.transform);

    if (!string.IsNullOrEmpty(m_Instructions))
      TutorialDetail.Show(() => GetLoc(m_Instructions));

    // The Support agent is looked up once here, and its IsSelected method is polled until it
    // returns true.
    yield return this.WaitForBool(AgentAI.GetAgent(AgentAI.AgentClass.Support).IsSelected);

    var selectAllBtn = AgentsHudUi.GetSelectAllButton();
    if (selectAllBtn == null)
    {
      Debug.LogError("Could not locate Select All Btn");
      gameObject.SetActive(false);
      yield break;
    }

    // PointerText is passed as a delegate, so the pointer label comes from the localised token.
    TutorialPointer.ShowPointer(PointerText, m_LeftMouse, selectAllBtn);

    if (!string.IsNullOrEmpty(m_Instructions2))
      TutorialDetail.Show(() => GetLoc(m_Instructions2));

    bool allSelected = false;
    // The loop yields a frame before each check. The flag starts true and is cleared by any
    // unselected agent, so an empty agent list counts as all selected.
    while (!allSelected)
    {
      yield return null;
      allSelected = true;
      var agents = AgentAI.GetAgents();
      foreach (var a in agents)
      {
        if (!a.IsSelected())
        {
          allSelected = false;
        }
      }
    }
    Debug.Log("Weapon toggle tutorial complete.");
    gameObject.SetActive(false);
  }

  private static AgentHudUi GetAgentHudUi()
  {
    AgentHudUi agentHudUi = AgentHudUi.GetAgentHudUi(AgentAI.AgentClass.Support);
    return agentHudUi;
  }
}
