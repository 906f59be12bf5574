/*
 * A menu button that passes its assigned MenuPanelUi to MenuSelectionAction when clicked, and
 * swaps between an optional highlight object and an optional normal object. Because of
 * ExecuteInEditMode, Awake also runs in the editor, where it wires the click listener and fills in
 * a missing target graphic.
 */
using System;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Button))]
public class MenuSelectionButton : MonoBehaviour
{
    [Tooltip("Menu panel this button is used to select")]
    public MenuPanelUi m_MenuPanel;
    [Tooltip("Enabled to highlight the button")]
    public GameObject m_Highlight;
    [Tooltip("Enabled to show normal state")]
    public GameObject m_Normal;
    [Tooltip("Get button colors from this template")]
    public Button m_ButtonTemplate;

    protected Text m_ButtonText;
    protected Action<MenuPanelUi> m_MenuSelectionAction;

    public Action<MenuPanelUi> MenuSelectionAction
    {
        get { return m_MenuSelectionAction; }
        set { m_MenuSelectionAction = value; }
    }

    public Text MenuButtonText
    {
        get
        {
            // The first Text found under the button, including inactive ones, is cached on first
            // access.
            return m_ButtonText ?? (m_ButtonText = Button.gameObject.GetComponentInChildren<Text>(true));
        }
    }

    public void Awake()
    {
        Button.onClick.AddListener(OnClick);
        
        if (Button.targetGraphic == null)
        {
            // Falls back to an Image on this object so the button still has a graphic to tint.
            Button.targetGraphic = GetComponent<Image>();
        }
    }

    void ConfigureButtonColors()
    {
        if (m_ButtonTemplate != null)
        {       
            Button.colors = m_ButtonTemplate.colors;
        }
    }

    Button Button
    {
        get
        {
            // Searched on every access, including inactive children. GetComponentInChildren also
            // checks this object itself first.
            return gameObject.GetComponentInChildren<Button>(true);
        }
    }

    void OnClick()
    {
        // If no action is assigned, a click does nothing.
        if (MenuSelectionAction != null)
        {
            MenuSelectionAction(m_MenuPanel);
        }
    }

    public MenuPanelUi MenuPanel
    {
        get { return m_MenuPanel; }
    }

    /// <summary>
    /// Passing true shows m_Highlight and hides m_Normal, and false does the reverse. Either object
    /// may be left unassigned.
    /// </summary>
    public void Highlight(bool highlight)
    {
        if (m_Highlight != null)
        {
            m_Highlight.SetActive(highlight);
        }

        if (m_Normal != null)
        {
            m_Normal.SetActive(!highlight);
        }
    }
}
