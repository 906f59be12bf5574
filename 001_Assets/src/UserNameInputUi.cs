/*
 * Runs the user-name entry form: a text field, a confirm button shown only while the field holds
 * text, and a collapsible game play options panel with a restore-defaults button. Listeners for
 * the option buttons are added once in Awake, while the field's change listener is added in
 * OnEnable and removed in OnDisable so repeated enables do not stack it. The options button title
 * is rebuilt every frame so it shows whether the current options are default or custom.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserNameInputUi : MonoBehaviour
{
    [Tooltip("Container for input field")]
    public UiPrefabContainer m_InputControlContainer = null;

    [Tooltip("Container for submit button")]
    public PrefabButton m_ButtonContainer = null;

    [Tooltip("Game play options button")]
    public PrefabButton m_GamePlayOptionsButton = null;

    [Tooltip("The game play options panel")]
    public RectTransform m_GamePlayOptionsPanel = null;

    [Tooltip("Container for resetore defaults button")]
    public PrefabButton m_RestoreDefaultsButtonContainer = null;
    /// <summary>
    /// Applied to the input field as its character limit each time the form is enabled.
    /// </summary>
    public int m_UsernameLimit = 64;

    public InputField InputField { get { return m_InputControlContainer.UiPrefabInstance.GetComponentInChildren<InputField>( true ); } }
    public Button ConfirmButton { get { return m_ButtonContainer.Button; } }
    public Button GamePlayOptionsButton { get { return m_GamePlayOptionsButton.Button; } }
    public Button RestoreDefaultButton { get { return m_RestoreDefaultsButtonContainer.Button; } }
    public Text RestoreDefaultButtonTitle { get { return m_RestoreDefaultsButtonContainer.ButtonText; } }
    public Text GamePlayOptionButtonTitle { get { return m_GamePlayOptionsButton.ButtonText; } }
    public Image GamePlayOptionButtonImage { get { return m_GamePlayOptionsButton.ButtonImage; } }

    void Awake()
    {
        // The options panel starts collapsed; OnEnable collapses it again whenever the form
        // reappears.
        m_GamePlayOptionsPanel.gameObject.SetActive( false ); // initial state
        GamePlayOptionsButton.onClick.AddListener(OnGamePlayOptionsClicked);
        RestoreDefaultButton.onClick.AddListener(OnRestoreDefaultsClicked);
    }

    private void OnGamePlayOptionsClicked()
    {
        // Toggles the panel first, so the icon update that follows sees the new state.
        m_GamePlayOptionsPanel.gameObject.SetActive( !m_GamePlayOptionsPanel.gameObject.activeSelf );
        UpdateExpandButtons();
    }

    private void OnRestoreDefaultsClicked()
    {
        DebugOptions.Get().SetDefaultGamePlayOptions();
    }

    private void UpdateExpandButtons()
    {
        // An open panel shows the collapse sprite, a closed one the expand sprite.
        GamePlayOptionButtonImage.sprite = m_GamePlayOptionsPanel.gameObject.activeSelf ? Manager.GetUIManager().m_CollapseSprite : Manager.GetUIManager().m_ExpandSprite;
    }

    /// <summary>
    /// Joins the localized options label, a colon and the localized default or custom word, then
    /// uppercases it. Example: with texts "Options" and "Custom" the result is "OPTIONS:CUSTOM".
    /// </summary>
    public string GetGamePlayOptionButtonTitle()
    {
        string result = TextManager.GetLoc("GAME_MODE_OPTIONS") + ":";
        if( DebugOptions.Get().DefaultGamePlayOptions() )
        {
            result += TextManager.GetLoc( "DEFAULT" );
        }
        else
        {
            result += TextManager.GetLoc( "CUSTOM" );
        }
        return result.ToUpper();
    }

    private bool HostGameSelected()
    {
        return DebugOptions.GetUser().m_MPHost;
    }

    private void SetButtonTitles()
    {
        GamePlayOptionButtonTitle.text = GetGamePlayOptionButtonTitle( );
    }

    private void OnEnable()
    {
        RestoreDefaultButtonTitle.text = TextManager.GetLoc( "DEFAULT" ).ToUpper();
        m_GamePlayOptionsPanel.gameObject.SetActive(false);
        SetButtonTitles();

        UpdateExpandButtons();

        InputField.onValueChange.AddListener(OnNameChanged);
        InputField.characterLimit = m_UsernameLimit;
        InputField.placeholder.GetComponent<Text>( true ).text = TextManager.GetLoc( "ENTER_USER_NAME" );

        UpdateConfirmButtonVisibility();
    }

    private void OnDisable()
    {
        InputField.onValueChange.RemoveListener(OnNameChanged);
    }


    protected void UpdateConfirmButtonVisibility()
    {
        // Shown only while the field has at least one character; a name of spaces still shows it
        // and is trimmed at creation.
        m_ButtonContainer.gameObject.SetActive( !string.IsNullOrEmpty( InputField.text ) );
    }

    private void OnNameChanged(string newName)
    {
        UpdateConfirmButtonVisibility();
    }

    void Update()
    {
        SetButtonTitles();
    }
}
