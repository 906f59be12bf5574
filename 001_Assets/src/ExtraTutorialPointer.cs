/*
 * Shows a tutorial pointer with a mouse icon at the first wanted-level indicator of the first
 * agent's HUD, plus an off-screen pointer. Both pointers are fetched from the UI manager only on
 * first access. On disable, any pointer that was fetched is destroyed, so the next enable fetches
 * new ones.
 */
using UnityEngine;

/// <summary>
/// Handles presentation of tutorial pointer and offscreen pointer. 
/// </summary>
public class ExtraTutorialPointer : MonoBehaviour
{
  TutorialPointerEx             m_TutorialPointer;
  OffScreenPointer              m_OffScreenPointer;

  public Sprite                 m_MouseIcon;

  public string                 m_PointerText = string.Empty;

  public TutorialPointerEx TutorialPointer
  {
    get
    {
      // Fetched lazily, so OnDisable only destroys a pointer that was actually requested.
      if (m_TutorialPointer == null)
      {
        m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx();
      }
      return m_TutorialPointer;
    }
  }

  public OffScreenPointer OffScreenPointer
  {
    get
    {
      if (m_OffScreenPointer == null)
      {
        m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
        // The colour is set once, when the pointer is obtained.
        m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;
      }
      return m_OffScreenPointer;
    }
  }
    
  void OnDisable()
  {
    if (m_TutorialPointer != null)
    {
      Manager.Destroy(m_TutorialPointer.gameObject);
      // Clearing the field makes the getter fetch a new pointer after re-enable.
      m_TutorialPointer = null;
    }
    if (m_OffScreenPointer != null)
    {
      Manager.Destroy(m_OffScreenPointer.gameObject);
      m_OffScreenPointer = null;
    }
  }

  void OnEnable()
  {
    // The cast to RectTransform is required by ShowPointerAtRect.
    Transform ammoIndicator = GetAgentHudUi().WantedUI.WantedLevelIndicatorUis[0].transform;
    TutorialPointer.ShowPointerAtRect(PointerText, m_MouseIcon, ammoIndicator as RectTransform, Vector2.zero);
  }

  string PointerText()
  {
    string retVal = string.Empty;
    // The localized text is passed through the generic text filter before display.
    if (!string.IsNullOrEmpty(m_PointerText))
      retVal = TextManager.GenericFiltering(TextManager.GetLoc(m_PointerText));

    return retVal;
  }

  static AgentHudUi GetAgentHudUi()
  {
    return AgentHudUi.GetAgentHudUi(AgentAI.FirstAgentAi().GetClass());
  }
}
