/*
 * Lists saved users for the login screen and serves them as the data source of its
 * LoginUserListUi. It shows the join button only in multiplayer, relabels its buttons when the
 * language changes, and reloads the users when one is added or deleted. Button clicks are passed
 * on through the OnJoinGame and OnNewUser actions, which LoginPanelUi subscribes to.
 */
using System;
using System.Collections.Generic;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class SelectUserPanelUi : MenuPanelUi, IListDataSource<UserData>
{
	public UiPrefabContainer m_LoginUserListContainer = null;
	public GameObject m_JoinButtonParent = null;

	private IListEvents<UserData> m_ListEvents = null;
	private LoginUserListUi m_LoginUserListUi = null;

    private readonly List<UserData> m_Users = new List<UserData>();

    public Action OnJoinGame { get; set; }
    public Action OnNewUser { get; set; }

    public IListEvents<UserData> ListEvents
    {
        get
        {
            return m_ListEvents;
        }
        set
        {
            m_ListEvents = value;
        }
    }
    public int Count { get { return m_Users.Count; } }
    public PrefabButton JoinGameButtonPrefab { get
        {
            return m_JoinButtonParent.GetComponentInChildren<PrefabButton>( true );
        }
    }
    /// <summary>
    /// Looks up the list component inside the container's instance on first access and caches it
    /// for later calls.
    /// </summary>
    public LoginUserListUi LoginUserListUi { get { return ( m_LoginUserListUi != null ) ? m_LoginUserListUi : m_LoginUserListUi = m_LoginUserListContainer.GetComponentInInstance<LoginUserListUi>( true ); } }
    public UserData this[ int _index ]
	{
		get
		{
			return m_Users[ _index ];
		}
	}

	/// <summary>
	/// Reads the static LoginPanelUi.MultiPlayer, so it must run after the mode is chosen; the
	/// panel calls it each time it is enabled.
	/// </summary>
	private void UpdateJoinButton()
	{
        if( LoginPanelUi.MultiPlayer)
		{
			m_JoinButtonParent.SetActive( true );
			JoinGameButtonPrefab.ButtonText.text = TextManager.GetLoc("JOIN_MULTIPLAYER");
		}
		else
		{
			m_JoinButtonParent.SetActive(false);
		}
	}

    protected override void OnMenuPanelEnable()
    {
		base.OnMenuPanelEnable();
        UpdateJoinButton( );
        UpdateNewUserButton();
    }

    /// <summary>
    /// Subscribes to language changes and user add/delete events, both removed again in OnDestroy,
    /// and makes this panel the list's data source before the base awake runs.
    /// </summary>
    protected override void MenuPanelAwake()
    {
        TextManager.LanguageChangedEvent += OnLanguageChanged;
        JoinGameButtonPrefab.Button.onClick.AddListener( OnJoinGameButton );
        LoginUserListUi.NewUserButton.onClick.AddListener( OnNewUserButton );
        SaveGame.AddDeleteUserEvent += AddDeleteUser;
        if( LoginUserListUi == null )
        {
            Debug.LogError("LoginPanelUi requires LoginUserListUi as child");
            return;
        }
        LoginUserListUi.DataSource = this;
		base.MenuPanelAwake();
	}

    private void OnNewUserButton()
    {
        Utils.SafeInvoke( OnNewUser );
    }

    private void OnJoinGameButton()
    {
        Utils.SafeInvoke( OnJoinGame );
    }

    private void UpdateNewUserButton()
    {
        LoginUserListUi.NewUserButtonText.text = TextManager.GetLoc( "NEW_USER" );
    }

    /// <summary>
    /// Relabels both buttons and reloads the user list after a language change.
    /// </summary>
    private void OnLanguageChanged()
    {
        UpdateJoinButton();
        UpdateNewUserButton();
        RefreshData();
    }

    private void OnDestroy()
    {
        SaveGame.AddDeleteUserEvent -= AddDeleteUser;
        TextManager.LanguageChangedEvent -= OnLanguageChanged;
    }

	private void AddDeleteUser()
	{
		RefreshData( );
	}

    public override bool IsAvailable()
	{
        return !Manager.GetUIManager().GetMainMenuManager().GameInProgress;
    }

    #region IListDataSource<UserData> Implementation

    /// <summary>
    /// Replaces the cached users with the entries of SaveGame.GetUsers, in the same order.
    /// </summary>
    public void RefreshData()
	{
		m_Users.Clear();
		List<UserData> userList = SaveGame.GetUsers();
		foreach (UserData userData in userList)
		{
			m_Users.Add( userData );
		}
	}

	/// <summary>
	/// Checks only the cached list, so the answer reflects the last RefreshData.
	/// </summary>
	public bool Contains(UserData _userData)
	{
		return m_Users.Contains(_userData);
	}
	#endregion
}
