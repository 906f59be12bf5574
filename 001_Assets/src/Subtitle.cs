using UnityEngine;
using System.Collections;

/// <summary>
/// Shows a line of text in a subtitle popup and then deactivates itself. On enable it waits for a
/// popup, then shows the text, localised or raw and optionally coloured, when the subtitle debug
/// option allows it. After m_TimeToShow seconds it hides the popup. With a time of zero or less,
/// the popup is left showing and the object deactivates at once.
/// </summary>
public class Subtitle : MonoBehaviour {

  [Tooltip("Subtitle text, or token if autolocalise is true")]
  public string m_Text;
  [Tooltip("Time after which subtitle dissapears 0=remain indefinitely")]
  public float m_TimeToShow;
  [Tooltip("Popup used to display the subtitle (if \"none\" it popup will be automatically located)")]
  public Popup m_SubtitlePopup;
  [Tooltip("Color to display the text")]
  [ColorId]
  public string m_ColorId;
  [Tooltip("Use unscaled time when waiting to hide")]
  public bool m_UnscaledTime;
  [Tooltip("Autolocalise the text")]
  public bool m_AutoLocalise = true;

  protected Color TextColor
  {
    get { return Manager.GetColorLibrary().GetColor(m_ColorId); }
  }

  protected Popup FindSubtitlePopup()
  {
    // This uses Unity's object truth test, so an assigned popup that has been destroyed counts as
    // missing and the UI manager's popup is used instead.
    return m_SubtitlePopup ? m_SubtitlePopup : Manager.GetUIManager().SubtitlePopup;
  }

  private string SubtitleText
  {
    get { return m_AutoLocalise ? TextManager.GetLoc(m_Text) : m_Text; }
  }

  void OnEnable()
  {
    StartCoroutine(SubtitleRoutine());
  }

  IEnumerator SubtitleRoutine()
  {
    // The log line is written once, and after that the popup is polled each frame until one
    // exists.
    if (!FindSubtitlePopup())
    {
      Debug.Log("Waiting for subtitle popup");
      while (FindSubtitlePopup() == null)
      {
        yield return null;
      }
    }

    Popup subTitlePopup = FindSubtitlePopup();

    // Even when display is turned off, the timed wait and deactivation below still run.
    if (DebugOptions.Get().ShowSubtitles)
    {
      if (string.IsNullOrEmpty(m_ColorId))
      {
        subTitlePopup.Show(SubtitleText, m_TimeToShow, true);
      }
      else
      {
        subTitlePopup.Show(SubtitleText, m_TimeToShow, TextColor, true);
      }
    }

    if (m_TimeToShow > 0.0f)
    {
      yield return this.WaitForSeconds(m_TimeToShow, m_UnscaledTime);

      // The popup can be destroyed during the wait, so it is re-tested before Hide is called.
      if (subTitlePopup)
        subTitlePopup.Hide();
    }

    gameObject.SetActive(false);
  }
}
