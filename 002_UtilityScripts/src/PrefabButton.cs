/*
 * Lazily finds and caches a Button, an optional Button5L, and the text and image of the
 * instantiated prefab, searching inactive objects too.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabButton : UiPrefabContainer
{
    // Assuming a PrefabButton has the structure:
    // ButtonText => Button [optionally => Button5L]
    // or: ButtonText => ButtonImage => Button

    private Text m_ButtonText;

    private Image m_ButtonImage;
    private Button m_Button;
    private Button5L m_Button5L;

    public Button5L Button5L { get { return m_Button5L != null ? m_Button5L : (m_Button5L = GetComponentInInstance<Button5L>(true)); } }
    public Button Button { get { return m_Button != null ? m_Button : (m_Button = GetComponentInInstance<Button>(true)); } }
    public Text ButtonText { get { return m_ButtonText != null ? m_ButtonText : (m_ButtonText = FindButtonText()); } }
    /// <summary>
    /// The cache is filled only when there is no Button5L; otherwise Button5L.Image is read on
    /// every access.
    /// </summary>
    public Image ButtonImage { get { return m_ButtonImage != null ? m_ButtonImage : FindButtonImage(); } }

    private Text FindButtonText()
    {
        // The Button5L text takes precedence. Without one, the first Text under the Button is
        // used.
        return Button5L == null ? Button.gameObject.GetComponentInChildren<Text>(true) : Button5L.Text;
    }

    private Image FindButtonImage()
    {
        return Button5L == null ? (m_ButtonImage = Button.GetComponent<Image>()) : Button5L.Image;
    }
}
