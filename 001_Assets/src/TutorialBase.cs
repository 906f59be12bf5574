using UnityEngine;

/// <summary>
/// Base class for tutorials. It fetches the shared tooltip, pointer, detail panel and off-screen
/// pointer from the UI manager on first use and caches them. On disable it destroys whichever of
/// them were fetched, so each enable of a tutorial works with fresh UI. GetLoc gives subclasses
/// localised and filtered text.
/// </summary>
public class TutorialBase : MonoBehaviour {
  
	ToolTipUi m_ToolTipUi;
  TutorialPointerEx m_TutorialPointer;
  TutorialDetailPanel m_TutorialDetail;
  OffScreenPointer m_OffScreenPointer;

  public ToolTipUi ToolTipUi
  {
    get
    {
      if (m_ToolTipUi != null)
      { 
        return m_ToolTipUi;
      }

      return m_ToolTipUi = Manager.GetUIManager().GetToolTipUi(true);
    }
  }

  public TutorialDetailPanel TutorialDetail
  {
    get
    {
      if (m_TutorialDetail != null)
      {
        return m_TutorialDetail;
      }
      
      return m_TutorialDetail = Manager.GetUIManager().GetTutorialDetailPanel(true);
    }
  }

  public TutorialPointerEx TutorialPointer
  {
    get
    {
      if (m_TutorialPointer == null)
      {
        m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx(true);
      }
      return m_TutorialPointer;
    }
  }

  public OffScreenPointer OffScreenPointer
  {
    get
    {
      if(m_OffScreenPointer == null)
      {
        m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
        // The colour is applied only when the off-screen pointer is first fetched.
        m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;
      }
      return m_OffScreenPointer;
    }
  }

  void OnDisable()
  {
    OnTutorialDisable();
  }

  /// <summary>
  /// Only UI objects that were actually fetched are destroyed, since the others are still null.
  /// Each field is cleared, so the next access fetches a new object.
  /// </summary>
  protected virtual void OnTutorialDisable()
  {

    if (m_ToolTipUi != null)
    {
      Manager.Destroy(m_ToolTipUi.gameObject);
      m_ToolTipUi = null;
    }

    if (m_TutorialPointer != null)
    {
      Manager.Destroy(m_TutorialPointer.gameObject);
      m_TutorialPointer = null;
    }

    if (m_TutorialDetail != null)
    {
      Manager.Destroy(m_TutorialDetail.gameObject);
      m_TutorialDetail = null;
    }

    if(m_OffScreenPointer != null)
    {
      Manager.Destroy(m_OffScreenPointer.gameObject);
      m_OffScreenPointer = null;
    }
  }

  /// <summary>
  /// Waits until a locally controlled agent exists, the one the tutorial steps then act on.
  /// </summary>
  protected Coroutine WaitForAgentToSpawn()
  {
    return this.WaitUntilTrue(() => AgentAI.FirstAgentAi(true) != null);
  }

  /// <summary>
  /// Looks up the token in TextManager and then runs the result through TextManager's generic
  /// filtering.
  /// </summary>
  protected string GetLoc(string token)
  {
    return TextManager.GenericFiltering(TextManager.GetLoc(token));
  }
}
