/*
 * Lazily finds and caches the Toggle in the instantiated prefab and the first Text beneath it,
 * including inactive objects.
 */
using UnityEngine.UI;

public class PrefabToggle : UiPrefabContainer
{
  private Toggle m_Toggle;
  private Text m_ToggleText;

  public Toggle Toggle { get { return m_Toggle != null ? m_Toggle : (m_Toggle = GetComponentInInstance<Toggle>(true)); } }
  public Text ToggleText { get { return m_ToggleText != null ? m_ToggleText : (m_ToggleText = Toggle.gameObject.GetComponentInChildren<Text>(true)); } }
} // PrefabToggle
