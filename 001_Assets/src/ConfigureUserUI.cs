/*
 * Lets the current user pick a color and a logo from two lists and then confirm. Each selection is
 * written straight into the current user's configuration. After each selection, the Initialize
 * button is made interactable only if the configuration is complete. Pressing the button saves the
 * user; only when that save succeeds are the debug options saved and the UserConfiguredOk callback
 * run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfigureUserUi : MonoBehaviour, IListEvents<Color>, IListEvents<LogoData>
{
    //delegates
    public delegate void UserConfiguredOkDelegate();

    //private members
    private UserConfiguredOkDelegate m_UserConfiguredOk;

    //public members
    [Tooltip( "Contains initialize button" )]
    public UiPrefabContainer m_InitializeButtonContainer;
    [Tooltip( "Logo selector list" )]
    public LogoSelectorUi m_LogoSelectorUi;
    [Tooltip( "Color selector list" )]
    public ColorListUi m_ColorListUi;

    void IListEvents<Color>.OnListModified()
    {
    }

    void IListEvents<LogoData>.OnListModified()
    {
    }

    public UserConfiguredOkDelegate UserConfiguredOk
    {
        get { return m_UserConfiguredOk; }
        set { m_UserConfiguredOk = value; }
    }

    public Button InitializeButton
    {
        // The button is looked up in the container's instance on each access, including inactive
        // children.
        get { return m_InitializeButtonContainer.UiPrefabInstance.GetComponentInChildren<Button>( true ); }
    }

    private void Awake()
    {
        InitializeButton.onClick.AddListener( OnInitialize );
    }

    private void UpdatedInitializeButton()
    {
        InitializeButton.interactable = SaveGame.CurrentUser != null && SaveGame.CurrentUser.IsConfigurationComplete();
    }

    private void OnInitialize()
    {     
        // If Save returns false, nothing further happens and the callback is not run.
        if ( SaveGame.CurrentUser.Save() )
        {
            DebugOptions.Get().SaveOptions();
            if ( UserConfiguredOk != null )
            {
                UserConfiguredOk();
            }    
        }
    }

    private void OnEnable()
    {
        InitializeButton.gameObject.GetComponentInChildren<Text>().text = TextManager.GetLoc("INITIALIZE_CONNECTION");

        // The button state is set only when a user and its configuration exist; otherwise it keeps
        // whatever interactable state it had.
        if (SaveGame.CurrentUser != null && SaveGame.CurrentUser.UserConfiguration != null)
        {
            UpdatedInitializeButton();
        }
    }

    public void OnItemSelected( Color listItem, ListUi<Color> sourceList )
    {
        SaveGame.CurrentUser.UserConfiguration.UserColor = listItem;
        UpdatedInitializeButton();
    }

    public bool IsListItemSelected( Color listItem, ListUi<Color> sourceList )
    {
        // The row whose color equals the stored user color is shown as selected.
        return SaveGame.CurrentUser != null && SaveGame.CurrentUser.UserConfiguration.UserColor == listItem;
    }

    public void OnItemSelected( LogoData listItem, ListUi<LogoData> sourceList )
    {
        // The logo is stored by sprite name, which IsListItemSelected compares against.
        SaveGame.CurrentUser.UserConfiguration.Logo = listItem.Sprite.name;
        UpdatedInitializeButton();
    }

    public bool IsListItemSelected( LogoData listItem, ListUi<LogoData> sourceList )
    {
        return SaveGame.CurrentUser != null && SaveGame.CurrentUser.UserConfiguration.Logo.Equals(listItem.Sprite.name);
    }
}
