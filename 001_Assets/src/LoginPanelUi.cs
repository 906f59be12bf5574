/*
 * Drives the login flow of the main menu: choosing single or multiplayer, picking or creating a
 * user, configuring that user, then starting, loading or listing saved games. MenuPanelAwake
 * builds random dev users and wires the child panels' events to this class, so panel actions
 * arrive here and become ShowPage calls or Manager game requests. The static MultiPlayer flag, set
 * by the game mode buttons, is also read by SelectUserPanelUi and decides which load path
 * ConfiguredUserSelected takes. OnGoBack maps the visible child panel to the page that led to it.
 */
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class LoginPanelUi : ParentMenuPanelUi, IListEvents<UserData>
{
	public SelectUserPanelUi m_SelectUserPanel = null;
	public UserNamePanelUi m_UserNamePanel = null;
	public SrGameServerPanelUi m_GameServerPanelUi = null;
	public ConfigureUserPanelUi m_ConfigureUserPanelUi = null;
	public LoadSavePanelUi m_SelectSavePanel = null;
	public LoadMpPanelUi m_LoadMpPanelUi = null;
	public GameModePanelUi m_GameModePanelUi = null;

	public SelectUserPanelUi SelectUserPanel { get { return m_SelectUserPanel; } }
	public SrGameServerPanelUi GameServerPanelUi { get { return m_GameServerPanelUi; } }
	public LoadSavePanelUi SelectSavePanel { get { return m_SelectSavePanel; } }
	public GameModePanelUi GameModePanelUi { get { return m_GameModePanelUi; } }
	public UserNamePanelUi UserNamePanel { get { return m_UserNamePanel; } }
	public ConfigureUserPanelUi ConfigureUserPanelUi { get { return m_ConfigureUserPanelUi; } }
	public LoadMpPanelUi LoadMpPanelUi { get { return m_LoadMpPanelUi; } }

    /// <summary>
    /// Static, so the chosen mode outlives this panel instance and can be read directly by
    /// SelectUserPanelUi to show or hide its join button.
    /// </summary>
    private static bool m_MultiPlayer = false;
    private UserData m_DevUser = null;
    private UserData m_DevLanMpUser = null;
    private UserData m_DevRsMpMpUser = null;

    public UserData DevUser { get { return m_DevUser; } }
    public UserData DevLanMpUser { get { return m_DevLanMpUser; } }
    public UserData DevRsMpUser { get { return m_DevRsMpMpUser; } }

	public static bool MultiPlayer
	{
        get { return m_MultiPlayer; }
        set { m_MultiPlayer = value; }
    }

    /// <summary>
    /// Inverse view of MultiPlayer; setting SinglePlayer to true stores false in the same static
    /// field.
    /// </summary>
    public static bool SinglePlayer {
        get { return !MultiPlayer; }
        set { MultiPlayer = !value; }
    }

	private static UserData NewDevUser(string _userName)
	{
		UserData userData = new UserData( _userName );
		RandomizeUserData( userData );
		return userData;
	}
	/// <summary>
	/// Gives the user a random company color and a random logo sprite name, each only when its
	/// source list is non-empty, so an empty list leaves that setting unchanged.
	/// </summary>
	public static void RandomizeUserData(UserData _devUser)
	{
        if( SrColors.CompanyColors.Length > 0 )
        {
            _devUser.UserConfiguration.UserColor = SrColors.CompanyColors.RandomElement( );
        }
        Sprite[ ] logoList = Manager.GetUIManager( ).LoadLogoSprites( );
        if( logoList.Length > 0 )
        {
            _devUser.UserConfiguration.Logo = logoList.RandomElement( ).name;
        }
	}

	/// <summary>
	/// The dev users are built before the events are wired; the two multiplayer dev users exist
	/// only when SrNetworkManager.MpEnabled, otherwise DevLanMpUser and DevRsMpUser stay null.
	/// Subscribing here routes the child panels' actions through this class, and
	/// base.MenuPanelAwake runs last.
	/// </summary>
	protected override void MenuPanelAwake( )
	{
        m_DevUser = NewDevUser( "Dev User" );
        if( SrNetworkManager.MpEnabled )
        {
            m_DevLanMpUser = NewDevUser( "Dev User MP(LAN)" );
            m_DevRsMpMpUser = NewDevUser( "Dev User MP(Relay Server)" );
        }
		SelectUserPanel.LoginUserListUi.ListEvents = this;
		SelectUserPanel.OnJoinGame += OnJoinGameSelected;
		SelectUserPanel.OnNewUser += OnNewUserSelected;
		// Hosting a new game leads to the user-name page, the same as choosing a new user.
		GameServerPanelUi.OnHostNewGame += OnNewUserSelected;
		UserNamePanel.OnNameOk = OnNewUserCreated;
		ConfigureUserPanelUi.ConfigureUserUi.UserConfiguredOk = OnUserConfiguredOk;
		m_GameModePanelUi.SinglePlayerButton.onClick.AddListener( OnSinglePlayer );
		m_GameModePanelUi.MultiPlayerButton.onClick.AddListener( OnMultiPlayer );
        base.MenuPanelAwake( );
	}

	protected override void MenuPanelDestroyed( )
	{
		base.MenuPanelDestroyed();
		SelectUserPanel.OnJoinGame -= OnJoinGameSelected;
		SelectUserPanel.OnNewUser -= OnNewUserSelected;
	}

	private void OnJoinGameSelected()
	{
		ShowGameServerPanel();
	}
	private void OnNewUserSelected()
	{
		ShowPage(UserNamePanel);
	}

	public void OnMultiPlayer()
	{
        MultiPlayer = true;
		ShowSelectUserPanel();
    }

	public void OnSinglePlayer()
	{
		MultiPlayer = false;
		ShowSelectUserPanel();
	}

	private void ShowSelectUserPanel()
	{
		ShowPage( SelectUserPanel );
	}

	#region IListEvents<UserData> Implementation
	/// <summary>
	/// Makes the picked user current, then goes on to games if its configuration is complete, or
	/// opens the configure page first.
	/// </summary>
	public void OnItemSelected(UserData listItem, ListUi<UserData> sourceList)
	{
		SaveGame.CurrentUser = listItem;
		if (SaveGame.CurrentUser.IsConfigurationComplete())
		{
			ConfiguredUserSelected();
		}
		else
		{
			ShowPage(ConfigureUserPanelUi);
		}
	}
	#endregion

	public bool ShowGameServerPanel()
	{
		return ShowPage( GameServerPanelUi );
	}

	protected int CurrentSaveCount()
	{
		return SaveGame.GetCurrentUserSaveFiles().Count;
	}


	/// <summary>
	/// Picks the next step from the current user's save count: zero saves starts a new game (or a
	/// multiplayer load with no save), exactly one save is loaded directly for the current mode,
	/// and two or more open the save selection page. Example: a multiplayer user with one save
	/// calls DoLoadMpGame with that slot's info.
	/// </summary>
	private void ConfiguredUserSelected()
	{
		int saveCount = CurrentSaveCount();
		if (saveCount == 0)
		{
            if( MultiPlayer )
			{
                Manager.ptr.DoLoadMpGame(null);
            }
            else
            {
            	Manager.ptr.DoNewGame();
            }
			return;
		}
		if (saveCount == 1)
		{
			if (SinglePlayer)
			{
				Manager.Get().DoLoadSpGame(SaveGame.GetFirstUserSaveSlot());
				return;
			}
			else
			{
				Manager.ptr.DoLoadMpGame(new SaveGameListElementData(SaveGame.GetFirstUserSaveSlotInfo(), true, true, false));
                return;
            }
        }

		ShowPage(SelectSavePanel);
	}

	/// <summary>
	/// Dev shortcuts: each sets the current user and the MPHost debug option before starting a new
	/// game; the two host variants differ only in the matchmaker flag.
	/// </summary>
	public void SelectDevUser()
	{
		SaveGame.CurrentUser = DevUser;
        DebugOptions.GetUser( ).m_MPHost = false;
		Manager.ptr.DoNewGame();
	}

	public void SelectHostLanDevUser( )
	{
		SaveGame.CurrentUser = DevLanMpUser;
		DebugOptions.GetUser( ).m_MPHost = true;
        DebugOptions.GetUser().m_MPEnableMatchmaker = false;
		Manager.Get().DoNewGame();
	}

	public void SelectHostRsDevUser( )
    {
		SaveGame.CurrentUser = DevRsMpUser;
		DebugOptions.GetUser( ).m_MPHost = true;
        DebugOptions.GetUser( ).m_MPEnableMatchmaker = true;
		Manager.Get().DoNewGame( );
    }

	/// <summary>
	/// Does nothing when no folder exists for that name; otherwise loads that user and continues as
	/// for a configured user, without checking whether its configuration is complete.
	/// </summary>
	public void SelectUser(string _userName)
	{
		if (SaveGame.UserFolderExists(_userName))
		{
			SaveGame.CurrentUser = SaveGame.GetUser(_userName);
			ConfiguredUserSelected();
		}
	}

	/// <summary>
	/// A freshly created user goes through the configure page before any game choice.
	/// </summary>
	private void OnNewUserCreated(UserData _userData)
	{
		SaveGame.CurrentUser = _userData;
		ShowPage(ConfigureUserPanelUi);
	}

	private void OnUserConfiguredOk()
	{
		ConfiguredUserSelected();
	}
	#region IListEvents<UserData>
	/// <summary>
	/// Returns false for every item, so the list marks none as selected; list changes are ignored.
	/// </summary>
	public bool IsListItemSelected(UserData listItem, ListUi<UserData> sourceList)
	{
		return false;
	}

	public void OnListModified()
	{
		
	}
	#endregion


	/// <summary>
	/// Steps back one page based on which child panel is visible, checked in this order; from the
	/// multiplayer load page it returns to save selection only with more than one save, because
	/// with a single save that page is skipped on the way in.
	/// </summary>
	public override void OnGoBack()
	{
        if( LoadMpPanelUi.IsVisible( ) )
        {
			if( CurrentSaveCount( ) > 1 )
            {
				ShowPage( SelectSavePanel );
            }
            else
            {
				ShowPage( SelectUserPanel );
            }
        }
        else if( SelectSavePanel.IsVisible( ) )
        {
            ShowPage( SelectUserPanel );
        }
        else if( GameServerPanelUi.IsVisible( ) )
        {
            ShowPage( SelectUserPanel );
        }
        else if( ConfigureUserPanelUi.IsVisible( ) )
        {
            ShowPage( SelectUserPanel );
        }
        else
        {
            ShowDefaultPage( );
		}
	}

	public override bool CanGoBack()
	{
		// Back is unavailable while the game mode panel's object is active.
		return !GameModePanelUi.gameObject.activeSelf;
	}

	public override bool IsAvailable( )
	{
		return !Manager.ptr.GameInProgress;
	}

	public void ShowUserSelection( )
	{
        ShowPage( SelectUserPanel );
    }

	/// <summary>
	/// Hands the chosen save to the multiplayer load page before showing it.
	/// </summary>
	public void ShowLoadMpGames( SaveGameListElementData _selectedSaveGame )
	{
        LoadMpPanelUi.SetSelectedSave( _selectedSaveGame );
		ShowPage( LoadMpPanelUi );
	}
}
