using UnityEngine;
using System.Collections;

/// <summary>
/// Teaches interaction with a terminal. After an agent spawns, it shows optional detail text and
/// points at the terminal with a localised label. It then listens to the terminal's
/// InteractionEndEvent and polls the resulting flag once a frame. When the flag is set, it
/// unsubscribes and deactivates the object.
/// </summary>
public class TerminalTutorial : TutorialBase {
  public Sprite m_InstructionSprite;
  public BasicInteractable m_TutorialTerminal;
  public Vector3 m_PointerOffset = new Vector3(0.0f, 1.0f, 0.0f);
  [Multiline]
  public string m_Instructions = "With agent selected right click on terminal to interact";
  public string m_InstructionsLinux = string.Empty;
  [Multiline]
  public string m_DetailInstructions = string.Empty;
  protected bool m_InteractionEnded;

  void OnEnable()
  {
    StartCoroutine(RunTutorial());
  }

  IEnumerator RunTutorial()
  {
    // The flag is cleared on each run, so re-enabling the object waits for a new interaction.
    m_InteractionEnded = false;

    yield return this.WaitForAgentToSpawn();

    if (!string.IsNullOrEmpty(m_DetailInstructions))
      TutorialDetail.Show(() => GetLoc(m_DetailInstructions));

    TutorialPointer.ShowPointer(PointerText, m_InstructionSprite, m_TutorialTerminal.transform, Vector2.zero, m_PointerOffset);
    OffScreenPointer.Target = m_TutorialTerminal.transform;

    // The handler is added after the pointer is shown, and only this handler sets the flag the
    // loop waits on.
    m_TutorialTerminal.InteractionEndEvent += OnInteractionEndEvent;

    while (m_InteractionEnded == false)
    {
      yield return null;
    }
    // The handler is removed before deactivating, so later interactions with the terminal no
    // longer call into this object.
    m_TutorialTerminal.InteractionEndEvent -= OnInteractionEndEvent;
    Debug.Log("Terminal tutorial complete.");
    gameObject.SetActive(false);
  }

  string PointerText()
  {
    string s = string.Empty;

    // An empty instruction gives an empty label rather than a lookup of an empty token.
    if (!string.IsNullOrEmpty(m_Instructions))
      s = GetLoc(m_Instructions);

    return s;
  }

  void OnInteractionEndEvent(BasicInteractable bi, AIEntity aie)
  {
    m_InteractionEnded = true;
  }
}
