/*
 * Shows the player how to inspect a terminal. It points at the terminal and waits for the
 * terminal's Selectable to be selected. After m_Wait1 seconds it shows the second text, then it
 * waits until m_Wait2 seconds have passed or the terminal is deselected, whichever comes first,
 * and deactivates.
 */
using UnityEngine;
using System.Collections;

public class SelectTerminalTutorial : TutorialBase {
  public string m_Instructions = "Hmmm... lets have a closer look at the terminal and see whats going on here.";
  public string m_Instructions2 = "Ok.. Yeah... My bad... Looks like this terminal has some higher security on it. We are going to need our hacker to get at this one... it even has lights on the side... I'll pay more attention from now on.";
  public BasicInteractable m_TutorialTerminal;
  public Sprite m_LeftMouse;
  public Vector3 m_PointerOffset = new Vector3(0.0f, 1.0f, 0.0f);
  public float m_Wait1 = 4.0f;
  public float m_Wait2 = 8.0f;

  private void OnEnable()
  {
    StartCoroutine(RunTutorial());
  }

  IEnumerator RunTutorial()
  {
    TutorialPointer.ShowPointer(m_LeftMouse, m_TutorialTerminal.transform, Vector2.zero, m_PointerOffset);
    OffScreenPointer.Target = m_TutorialTerminal.transform;

    TutorialDetail.Show(() => GetLoc(m_Instructions));

    // The Selectable is taken from the terminal's children and reused for both waits.
    Selectable selectable = m_TutorialTerminal.GetComponentInChildren<Selectable>();
    yield return this.WaitForBool(selectable.IsSelected);

		yield return new WaitForSeconds(m_Wait1);

    if (!string.IsNullOrEmpty(m_Instructions2))
      TutorialDetail.Show(() => GetLoc(m_Instructions2));

    float timer = m_Wait2;
    // The countdown uses scaled frame time, so with the default 8 seconds at 60 fps it runs about
    // 480 frames. Deselecting the terminal ends it early.
    while (timer > 0.0f && selectable.IsSelected())
    {
      timer -= Time.deltaTime;
      yield return null;
    }

    Debug.Log("Weapon toggle tutorial complete.");
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Returns the HUD belonging to the Support agent class.
  /// </summary>
  private static AgentHudUi GetAgentHudUi()
  {
    AgentHudUi agentHudUi = AgentHudUi.GetAgentHudUi(AgentAI.AgentClass.Support);
    return agentHudUi;
  }
}
