/*
 * Runs the multiplayer server browser panel. It subscribes to the active game discovery service
 * and stores each found match as a listing. Every LateUpdate it redraws one page of those
 * listings, filtered by name text, broadcast option flags and full-server state and ordered by the
 * chosen sort column. The scope, player and option popups build their child buttons when shown and
 * destroy them when hidden; their clicks change the active service, the ignore-full flag or the
 * two option bitmasks that the filter reads. A coroutine started on enable pings stale listings
 * one per frame in turn, and joining a server pauses discovery until the join routine finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ui;
using Assets.Scripts.ui.MainMenu;
using Assets.Scripts.ui.MainMenu.Multiplayer;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SrGameServerPanelUi : MenuPanelUi, IListElementEvents<GameMatchInfo>, IToolTipQuery
{
    #region StaticFields
    /// <summary>
    /// Page size. It is used both to step m_Top and to cap how many list elements
    /// UpdateDisplayedServers keeps alive.
    /// </summary>
    public int m_MaxServersPerPage = 12;
    public NonScrollListUi m_ServerListUiContainer;
    public PrefabButton m_Refresh;
    public PrefabButton m_SetScopeButton;
    public PrefabButton m_SetPlayesButton;
    public PrefabButton m_NextPage;
    public PrefabButton m_PreviousPage;
    public PrefabButton m_JoinGame;
    public PrefabButton m_HostGame;
    public UiPrefabContainer m_ServerNameFilterContainer;
    public RectTransform m_FilterParent;
    public Button m_ServerNameSortButton;
    public Button m_PlayersSortButton;
    public Button m_PingSortButton;
    public Image m_ServerNameSortOrderImg;
    public Image m_PlayersSortOrderImg;
    public Image m_PingSortOrderImg;
    public ToolTip m_SetScopeToolTip;
    public ToolTip m_SetPlayersToolTip;
    public RectTransform m_ScopePopUp;
    public RectTransform m_PlayersPopUp;
    public RectTransform m_ServerOptionsPopUp;
    public Text m_ServerOptionsPopupTitle;
    public Button5L m_ScopeButtonPrefab;
    public Button5L m_PlayersButtonPrefab;
    public Button5L m_ServerOptionsPrefab;

    protected static readonly Vector3 NormalImgScale = Vector3.one;
    /// <summary>
    /// Flipping Y turns the sort arrow over. UpdateSortFieldUi applies this scale when sorting is
    /// ascending and the normal scale when it is descending.
    /// </summary>
    protected static readonly Vector3 UpsideDownImgScale = new Vector3(1f, -1f, 1f);
    /// <summary>
    /// Passed unchanged to DoGetPing as its limit for each ping request.
    /// </summary>
    protected static readonly int MaxPing = 2000;
    /// <summary>
    /// A listing is pinged again only once its TimeSinceLastPing exceeds this value.
    /// </summary>
    protected static readonly float PingRefreshRate = 30f;
    /// <summary>
    /// Localisation tokens for scope names. A service type missing from this map is shown by its
    /// enum name instead (see GetScopeTitle).
    /// </summary>
    protected static readonly Dictionary<GameDiscoveryServiceType, string> DiscoveryServiceTypeNameTokens =
        new Dictionary<GameDiscoveryServiceType, string>
        {
            {GameDiscoveryServiceType.SimpleLan, "SERVER_LIST_LOCAL"},
            {GameDiscoveryServiceType.Unity, "SERVER_LIST_INTERNET"},
            {GameDiscoveryServiceType.Steam, "SERVER_LIST_FRIENDS"}
        };

    /// <summary>
    /// Tooltip tokens looked up by GetToolTipText for the scope button. A missing type falls back
    /// to the enum name in the same way.
    /// </summary>
    protected static readonly Dictionary<GameDiscoveryServiceType, string> DiscoveryServiceTypeToolTipTokens =
        new Dictionary<GameDiscoveryServiceType, string>
        {
            {GameDiscoveryServiceType.SimpleLan, "SERVER_LIST_LOCAL_TOOLTIP"},
            {GameDiscoveryServiceType.Unity, "SERVER_LIST_INTERNET_TOOLTIP"},
            {GameDiscoveryServiceType.Steam, "SERVER_LIST_FRIENDS_TOOLTIP"}
        };

    public Action OnHostNewGame { get; set; }

    /// <summary>
    /// Rebuilt from the network manager's registered discovery services on every read, in the order
    /// its dictionary enumerates them. The scope popup's button order and the cycling order follow
    /// from this.
    /// </summary>
    protected static List<GameDiscoveryServiceType> DiscoveryServerTypes
    {
        get { return Manager.GetNetworkManager().GameDiscoveryServices.Keys.ToList(); }
    }

    protected int CurrentDiscoveryServiceTypeIndex
    {
        get { return DiscoveryServerTypes.IndexOf(ActiveGameDiscoveryServiceType); }
    }

    protected void SetNextDiscoveryServiceType()
    {
        // Wraps around to the first service. For example, with 3 services and the current one at
        // index 2, (2+1)%3 gives 0. If the active type is not registered, IndexOf returns -1 and
        // this picks index 0.
        int nextServiceIndex = (CurrentDiscoveryServiceTypeIndex + 1)%DiscoveryServerTypes.Count;
        ActiveGameDiscoveryServiceType = DiscoveryServerTypes[nextServiceIndex];
        UpdateSetScopeButtonUi();
    }

    private IGameMatch SelectedMatch
    {
        // Reads through the stored GameMatchInfo, so it keeps the match object held when the
        // server was selected, even if OnServerFound has since replaced that listing.
        get { return (SelectedServer == null) ? null : SelectedServer.GameMatch; }
    }

    public NonScrollListUi ServerListUi
    {
        get { return m_ServerListUiContainer; }
    }

    public InputField ServerNameFilterInput
    {
        get { return m_ServerNameFilterContainer.UiPrefabInstance.GetComponentInChildren<InputField>(true); }
    }

    public Text FilterPlaceHolderText
    {
        get { return ServerNameFilterInput.placeholder.GetComponent<Text>(true); }
    }

    protected List<GameMatchInfo> GameServerListings
    {
        get { return m_GameServerListings; }
    }

    /// <summary>
    /// Links one sortable column's header button and order arrow to the key selector that
    /// SortedList orders listings by.
    /// </summary>
    protected struct SortFieldUi
    {
        #region StaticFields

        private readonly Button m_SortButton;
        private readonly Image m_SortOrderImg;
        private readonly Func<GameMatchInfo, object> m_SortFieldSelector;

        #endregion

        public SortFieldUi(Button sortButton, Image sortOrderImg, Func<GameMatchInfo, object> sortFieldSelector)
        {
            m_SortButton = sortButton;
            m_SortOrderImg = sortOrderImg;
            m_SortFieldSelector = sortFieldSelector;
        }

        #region Properties

        public Button SortButton
        {
            get { return m_SortButton; }
        }

        public Image SortOrderImg
        {
            get { return m_SortOrderImg; }
        }

        public Func<GameMatchInfo, object> SortFieldSelector
        {
            get { return m_SortFieldSelector; }
        }

        #endregion
    }

    /// <summary>
    /// Builds a new ordered list on each read, using the default comparer on the boxed key (name
    /// string, player count or ping). If the current field has no entry, the backing list itself is
    /// returned unsorted rather than a copy.
    /// </summary>
    protected List<GameMatchInfo> SortedList
    {
        get
        {
            SortFieldUi sortFieldUi;
            if (m_SortFieldUis.TryGetValue(CurrentSortField, out sortFieldUi))
            {
                return (m_SortAscending)
                    ? GameServerListings.OrderBy(sortFieldUi.SortFieldSelector).ToList()
                    : GameServerListings.OrderByDescending(sortFieldUi.SortFieldSelector).ToList();
            }
            return GameServerListings;
        }
    }

    protected List<GameMatchInfo> FilteredSortedList
    {
        // Sorting comes first, so the filtered result keeps the chosen order. Callers such as
        // UpdateDisplayedServers and OnNextPage index into this result, not into
        // GameServerListings.
        get { return SortedList.Where(info => FilterMatch(info.GameMatch)).ToList(); }
    }

    public string ServerNameFilter
    {
        get { return ServerNameFilterInput.text; }
    }

    protected ServerListSortField CurrentSortField
    {
        get { return m_CurrentSortField; }
        set { m_CurrentSortField = value; }
    }

    private IGameDiscoveryService ActiveGameDiscoveryService
    {
        get { return NetworkManager.GetGameDiscoveryService(ActiveGameDiscoveryServiceType); }
    }

    private static INetworkManager NetworkManager
    {
        get { return Manager.ptr.NetworkManager; }
    }

    protected GameDiscoveryServiceType ActiveGameDiscoveryServiceType
    {
        get { return m_ActiveGameDiscoveryServiceType; }
        set
        {
            // The order matters. ActiveGameDiscoveryService is derived from this field, so the old
            // service must be unsubscribed before the field changes, and the new one subscribed
            // only after the list has been emptied of the old service's results.
            if (m_ActiveGameDiscoveryServiceType != value)
			{
				StopListeningForGames();
				m_ActiveGameDiscoveryServiceType = value;
				ClearList();
                StartListeningForGames();
            }
        }
    }

    /// <summary>
    /// Index of the first filtered, sorted listing shown on the current page. It is reset to 0 by
    /// ClearList.
    /// </summary>
    protected int m_Top;
    protected GameMatchInfo m_SelectedServer;
    protected ServerListSortField m_CurrentSortField;
    /// <summary>
    /// When set, FilterMatch drops matches that SrNetworkManager reports as full.
    /// </summary>
    protected bool m_IgnoreFull;
    /// <summary>
    /// Bits of the BroadcastServerOptions values that a server must have set to pass MatchFlags,
    /// unless the same bit is also in m_IgnoredFilterFlags.
    /// </summary>
    protected int m_ServerFilterFlags;
    protected List<GameMatchInfo> m_GameServerListings = new List<GameMatchInfo>();
    protected bool m_SortAscending = true;
    /// <summary>
    /// Starts with every bit set, so every option is ignored and MatchFlags accepts any server
    /// flags until the user picks On or Off for an option.
    /// </summary>
    protected int m_IgnoredFilterFlags = -1;
    protected List<Button5L> m_ScopeButtons = new List<Button5L>();
    protected List<Button5L> m_PlayersButtons = new List<Button5L>();
    protected List<Button5L> m_ServerOptionsButtons = new List<Button5L>();

    protected List<BroadcastOptionFilterUi> m_OptionFilterUis = new List<BroadcastOptionFilterUi>();

    protected GameDiscoveryServiceType m_ActiveGameDiscoveryServiceType = GameDiscoveryServiceType.Unity;

    protected GameMatchInfo SelectedServer
    {
        get { return m_SelectedServer; }
        // Each assignment, including null when paging or clearing, re-evaluates whether the join
        // button is interactable.
        set
        {
            m_SelectedServer = value;
            UpdateJoinButton();
        }
    }

    private void UpdateJoinButton()
    {
        // Join is interactable only for a selected match that SrNetworkManager reports as
        // compatible.
        m_JoinGame.Button.interactable = m_SelectedServer != null &&
                                         SrNetworkManager.Compatible(m_SelectedServer.GameMatch);
    }

    protected Dictionary<ServerListSortField, SortFieldUi> m_SortFieldUis;

    #endregion
    #region Functions

    protected override void MenuPanelAwake()
    {
        m_SetScopeButton.Button.onClick.AddListener(OnShowScopePopup);
        m_SetPlayesButton.Button.onClick.AddListener(OnShowPlayersPopup);
        m_Refresh.Button.onClick.AddListener(OnRefresh);
        m_NextPage.Button.onClick.AddListener(OnNextPage);
        m_PreviousPage.Button.onClick.AddListener(OnPreviousPage);
        m_JoinGame.Button.onClick.AddListener(OnJoinSelected);
        m_HostGame.Button.onClick.AddListener(OnHostSelected);
        // The filter text is also read directly by FilterMatch on every evaluation, so the list
        // reacts to typing even before end-edit forwards the text to the service.
        ServerNameFilterInput.onEndEdit.AddListener(OnUpdateServerNameFilter);
        ServerNameFilterInput.text = string.Empty;
        // Sort buttons and option filter UIs must exist before OnMenuPanelEnable, which calls
        // UpdateSortFieldUi and UpateFilterOptionUi.
        InitSortFields();
        InitOptionFilters();
        base.MenuPanelAwake();
    }

    private void OnHostSelected()
    {
        Utils.SafeInvoke(OnHostNewGame);
    }

    private void SetDiscoveryServiceType(GameDiscoveryServiceType discoveryService)
    {
        ActiveGameDiscoveryServiceType = discoveryService;
    }

    private void UpdateSortFieldUi()
    {
        // Hides the arrow on every column except the current one, then shows the current arrow
        // turned to match m_SortAscending.
        var otherSortFields = m_SortFieldUis.Keys.Where(k => k != CurrentSortField);

        foreach (var sortFieldUi in otherSortFields)
        {
            m_SortFieldUis[sortFieldUi].SortOrderImg.enabled = false;
        }

        SortFieldUi sortUi;
        if (m_SortFieldUis.TryGetValue(CurrentSortField, out sortUi))
        {
            sortUi.SortOrderImg.enabled = true;
            sortUi.SortOrderImg.rectTransform.localScale =
                (m_SortAscending) ? UpsideDownImgScale : NormalImgScale;
        }
    }

    private void InitOptionFilters()
    {
        // Collects the option filter widgets already placed under m_FilterParent, including
        // inactive ones. Later sprite lookups and state refreshes use this list.
        m_OptionFilterUis = m_FilterParent.GetComponentsInChildren<BroadcastOptionFilterUi>(true).ToList();

        foreach (var filterUi in m_OptionFilterUis)
        {
            // Copied per iteration so each listener captures its own filter UI rather than a
            // shared loop variable.
            BroadcastOptionFilterUi ui = filterUi;
            filterUi.m_FilterButton.onClick.AddListener(() => { OnBroadcastOption(ui.m_BroadcastServerOption); });
        }
    }

    private void OnBroadcastOption(BroadcastServerOptions broadcastServerOption)
    {
        // The other popups are closed first so at most one popup is open. Clicking the same option
        // again closes its popup, and clicking a different option rebuilds the popup for that
        // option.
        ShowPlayersPopup(false);
        ShowScopePopup(false);

        if (ShowingPopUp(broadcastServerOption))
        {
            HideServerOptionsPopUp();
        }
        else
        {
            ShowServerOptionsPopUp(broadcastServerOption);
        }
    }

    private bool ShowingPopUp(BroadcastServerOptions broadcastServerOption)
    {
        // The popup counts as showing this option if any live popup button carries a filter
        // component for it. After HideServerOptionsPopUp destroys the buttons, this is false.
        return
            m_ServerOptionsButtons.Any(
                x => x.GetComponent<BroadcastOptionFilterUi>().m_BroadcastServerOption == broadcastServerOption);
    }

    private void UpateFilterOptionUi()
    {
        // Ignored takes priority over On and Off, which matches MatchFlags, where an ignored bit
        // passes whatever the server or filter bits are.
        foreach (var optionFilterUi in m_OptionFilterUis)
        {
            if (Utils.IsSet((int) optionFilterUi.m_BroadcastServerOption, m_IgnoredFilterFlags))
            {
                optionFilterUi.SetIgnored();
            }
            else if (Utils.IsSet((int) optionFilterUi.m_BroadcastServerOption, m_ServerFilterFlags))
            {
                optionFilterUi.SetOn();
            }
            else
            {
                optionFilterUi.SetOff();
            }
        }
    }

    private void InitSortFields()
    {
        // Each column pairs its UI with a key selector: server name, current player count, or the
        // ping stored on the listing.
        m_SortFieldUis = new Dictionary<ServerListSortField, SortFieldUi>
        {
            {
                ServerListSortField.ServerName, new SortFieldUi(m_ServerNameSortButton, m_ServerNameSortOrderImg,
                    x => x.GameMatch.GetServerName())
            },
            {
                ServerListSortField.Players, new SortFieldUi(m_PlayersSortButton, m_PlayersSortOrderImg,
                    x => x.GameMatch.GetCurrentPlayers())
            },
            {
                ServerListSortField.Ping, new SortFieldUi(m_PingSortButton, m_PingSortOrderImg, x => x.GetPing())
            }
        };

        foreach (var sortFieldUi in m_SortFieldUis.Keys)
        {
            // Per-iteration copy so each header button sorts by its own column.
            var localKey = sortFieldUi;
            m_SortFieldUis[sortFieldUi].SortButton.onClick.AddListener(() => { OnSortBy(localKey); });
        }
    }

    private void OnSortBy(ServerListSortField sortField)
    {
        // Clicking the active column reverses the order. Clicking another column switches to it
        // and always starts ascending.
        if (CurrentSortField == sortField)
        {
            m_SortAscending = !m_SortAscending;
        }
        else
        {
            m_SortAscending = true;
            CurrentSortField = sortField;
        }
        UpdateSortFieldUi();
    }


    private void OnUpdateServerNameFilter(string serverNameFilter)
    {
        // Only the service is told here. The local list still filters on the live input text
        // through FilterMatch.
        ActiveGameDiscoveryService.SetServerNameFilter(serverNameFilter);
    }

    private void UpdateFilterUi()
    {
        FilterPlaceHolderText.text = TextManager.GetLoc("MENU_MULTIPLAYER_MPServerName");
        UpateFilterOptionUi();
    }

    private void OnJoinSelected()
    {
        StartCoroutine(JoinSelectedRoutine());
    }

    private IEnumerator JoinSelectedRoutine()
    {
        // Discovery events are unsubscribed for the length of the join routine and resubscribed
        // once it completes.
        StopListeningForGames();
        yield return Manager.ptr.DoJoinServerRoutine(SelectedMatch);
        StartListeningForGames();
    }

    private void OnPreviousPage()
    {
        // Moves back one page only if that does not go below 0. For example, with a page size of
        // 12, m_Top 12 goes to 0, but m_Top 0 stays at 0. The list UI is emptied so LateUpdate
        // rebuilds the page.
        if (m_Top - m_MaxServersPerPage >= 0)
        {
            SelectedServer = null;
            m_Top -= m_MaxServersPerPage;
            ServerListUi.ClearList();
        }
    }

    private void OnNextPage()
    {
        // Moves on only if the next page would start inside the filtered list. For example, with a
        // page size of 12, m_Top 0 and 20 listings, 12 < 20 allows the move; from 12, 24 < 20 does
        // not.
        if (m_Top + m_MaxServersPerPage < FilteredSortedList.Count)
        {
            SelectedServer = null;
            m_Top += m_MaxServersPerPage;
            ServerListUi.ClearList();
        }
    }

    private void OnRefresh()
    {
        // Asks the service to refresh, then drops all current listings. The list fills again as
        // GameServerFound events arrive.
        if (ActiveGameDiscoveryService != null)
        {
            ActiveGameDiscoveryService.Refresh();
        }
        ClearList();
    }

    private void OnShowScopePopup()
    {
        ShowPlayersPopup(false);
        HideServerOptionsPopUp();
        // Toggles this popup from its current visibility after closing the other two.
        ShowScopePopup(!m_ScopePopUp.gameObject.activeSelf);
    }

    private void OnShowPlayersPopup()
    {
        ShowScopePopup(false);
        HideServerOptionsPopUp();
        ShowPlayersPopup(!m_PlayersPopUp.gameObject.activeSelf);
    }

    protected override void OnMenuPanelEnable()
    {
        ShowScopePopup(false);
        ShowPlayersPopup(false);
        HideServerOptionsPopUp();
        // Starts from an empty list and page 0 before subscribing, so results from an earlier
        // visit are not kept.
        ClearList();
        StartListeningForGames();
        UpdateDisplayedServers();
        UpdateFilterUi();
        UpdateSortFieldUi();
        UpdateSetScopeButtonUi();
        UpdateSetPlayersButtonUi();
        UpdateFilterUi();
        // The ping loop never exits on its own. It runs for as long as Unity keeps coroutines on
        // this behaviour alive.
        StartCoroutine(UpdatePingTimesRoutine());
        LocaliseButtons();
        base.OnMenuPanelEnable();
    }

    private void LocaliseButtons()
    {
        m_Refresh.ButtonText.text = TextManager.GetLoc("SERVER_LIST_REFRESH");
        m_NextPage.ButtonText.text = TextManager.GetLoc("SERVER_LIST_NEXT");
        m_PreviousPage.ButtonText.text = TextManager.GetLoc("SERVER_LIST_PREVIOUS");
        m_JoinGame.ButtonText.text = TextManager.GetLoc("SERVER_JOIN");
        m_HostGame.ButtonText.text = TextManager.GetLoc("MENU_MULTIPLAYER_MPHost");
    }

    private void ShowScopePopup(bool show)
    {
        // Buttons are rebuilt on every show and destroyed on hide, so the scope list reflects the
        // services registered at that moment.
        m_ScopePopUp.gameObject.SetActive(show);

        if (show)
        {
            CreateScopeButtons();
        }
        else
        {
            DestroyButtons(m_ScopeButtons);
        }
    }

    private void ShowPlayersPopup(bool show)
    {
        m_PlayersPopUp.gameObject.SetActive(show);

        if (show)
        {
            CreatePlayersButtons();
        }
        else
        {
            DestroyButtons(m_PlayersButtons);
        }
    }

    private void ShowServerOptionsPopUp(BroadcastServerOptions broadcastServerOption)
    {
        // The title and three state buttons are always built for the option just clicked.
        // CreateServerOptionsButtons first destroys any buttons left from another option.
        m_ServerOptionsPopUp.gameObject.SetActive(true);
        m_ServerOptionsPopupTitle.text = GetOptionPopupTitle(broadcastServerOption);
        CreateServerOptionsButtons(broadcastServerOption);
    }

    private void HideServerOptionsPopUp()
    {
        DestroyButtons(m_ServerOptionsButtons);
        m_ServerOptionsPopUp.gameObject.SetActive(false);
    }

    private void CreateScopeButtons()
    {
        // Destroys any earlier set so repeated shows do not pile up duplicate buttons.
        DestroyButtons(m_ScopeButtons);

        foreach (var discoveryServerType in DiscoveryServerTypes)
        {
            // Per-iteration copy captured by the listener below.
            var type = discoveryServerType;
            Button5L button = m_ScopePopUp.gameObject.InstantiateAsChild(m_ScopeButtonPrefab);
            button.Button.onClick.AddListener(() => OnScopeSelected(type));
            button.Text.text = GetScopeTitle(type);
            m_ScopeButtons.Add(button);
        }
    }

    private void CreatePlayersButtons()
    {
        DestroyButtons(m_PlayersButtons);

        // Two fixed choices: accept any player count, or hide full servers. Both call
        // OnIgnoreFull, which stores the flag and closes the popup.
        Button5L fullButton = m_PlayersPopUp.gameObject.InstantiateAsChild(m_PlayersButtonPrefab);
        fullButton.Button.onClick.AddListener(() => OnIgnoreFull(false));
        fullButton.Text.text = GetPlayerFilterTitle(false);
        m_PlayersButtons.Add(fullButton);

        Button5L ignoreFullButton = m_PlayersPopUp.gameObject.InstantiateAsChild(m_PlayersButtonPrefab);
        ignoreFullButton.Button.onClick.AddListener(() => OnIgnoreFull(true));
        ignoreFullButton.Text.text = GetPlayerFilterTitle(true);
        m_PlayersButtons.Add(ignoreFullButton);
    }

    private string GetStateText(BroadcastOptionStates state)
    {
        // The same On and Off tokens are reused for every option, and the Ignore state shows both
        // joined with a slash.
        const string onToken = "MENU_OPTIONS_SubtitlesOn";
        const string offToken = "MENU_OPTIONS_SubtitlesOff";
        
        switch (state)
        {
            case BroadcastOptionStates.On:
                return TextManager.GetLoc(onToken);
            case BroadcastOptionStates.Off:
                return TextManager.GetLoc(offToken);
            case BroadcastOptionStates.Ignore:
                return string.Format("{0}/{1}", TextManager.GetLoc(onToken), TextManager.GetLoc(offToken));
            default:
                // Only the three known states have labels; any other value throws.
                throw new ArgumentOutOfRangeException("state", state, null);
        }
    }

    private void CreateServerOptionsButtons(BroadcastServerOptions broadcastServerOption)
    {
        // Buttons are added in the order Off, Ignore, On, which is their order in the popup.
        DestroyButtons(m_ServerOptionsButtons);
        AddServerOptionPopUpButton(broadcastServerOption, BroadcastOptionStates.Off);
        AddServerOptionPopUpButton(broadcastServerOption, BroadcastOptionStates.Ignore);
        AddServerOptionPopUpButton(broadcastServerOption, BroadcastOptionStates.On);
    }

    private void AddServerOptionPopUpButton(BroadcastServerOptions broadcastServerOption, BroadcastOptionStates state)
    {
        // Each button carries its own filter component set up with this option's sprites and a
        // fixed state. Its click applies that state through OnFilterOption.
        Button5L buttonFull = m_ServerOptionsPopUp.gameObject.InstantiateAsChild(m_ServerOptionsPrefab);
        var uiFilter = buttonFull.GetComponent<BroadcastOptionFilterUi>();
        uiFilter.m_BroadcastServerOption = broadcastServerOption;
        uiFilter.m_FilteredSprite = GetFilteredSprite(broadcastServerOption);
        uiFilter.m_UnfilteredSprite = GetUnfilteredSprite(broadcastServerOption);
        uiFilter.SetState(state);
        buttonFull.Button.onClick.AddListener(() => OnFilterOption(broadcastServerOption, state));
        buttonFull.Text.text = GetStateText(state);
        m_ServerOptionsButtons.Add(buttonFull);
    }

    private Sprite GetUnfilteredSprite(BroadcastServerOptions broadcastServerOption)
    {
        // Looks up the panel's own filter widget for this option so popup buttons show the same
        // sprites.
        BroadcastOptionFilterUi ui = m_OptionFilterUis.First(o => o.m_BroadcastServerOption == broadcastServerOption);
        return (ui == null) ? null : ui.m_UnfilteredSprite;
    }

    private Sprite GetFilteredSprite(BroadcastServerOptions broadcastServerOption)
    {
        BroadcastOptionFilterUi ui = m_OptionFilterUis.First(o => o.m_BroadcastServerOption == broadcastServerOption);
        return (ui == null) ? null : ui.m_FilteredSprite;
    }

    private void OnFilterOption(BroadcastServerOptions broadcastServerOption, BroadcastOptionStates state)
    {
        // On clears the ignore bit and requires the option bit. Off clears both, so the server
        // must lack the bit. Any other state sets only the ignore bit and leaves the filter bit as
        // it was, because MatchFlags disregards it while the option is ignored.
        switch (state)
        {
            case BroadcastOptionStates.On:
                Utils.Clear((int) broadcastServerOption, ref m_IgnoredFilterFlags);
                Utils.Set((int) broadcastServerOption, ref m_ServerFilterFlags);
                break;
            case BroadcastOptionStates.Off:
                Utils.Clear((int) broadcastServerOption, ref m_IgnoredFilterFlags);
                Utils.Clear((int) broadcastServerOption, ref m_ServerFilterFlags);
                break;
            default:
                Utils.Set((int) broadcastServerOption, ref m_IgnoredFilterFlags);
                break;
        }
        // Closes the popup, then repaints the option widgets from the updated bitmasks.
        HideServerOptionsPopUp();
        UpdateFilterUi();
    }

    private void DestroyButtons(List<Button5L> buttonList)
    {
        buttonList.ClearAndDestroy();
    }

    private void OnIgnoreFull(bool ignoreFull)
    {
        m_IgnoreFull = ignoreFull;
        ShowPlayersPopup(false);
        UpdateSetPlayersButtonUi();
    }

    private void OnScopeSelected(GameDiscoveryServiceType type)
    {
        // The setter does nothing when the same scope is picked again. The button label is still
        // refreshed here.
        SetDiscoveryServiceType(type);
        ShowScopePopup(false);
        UpdateSetScopeButtonUi();
    }

    private IEnumerator UpdatePingTimesRoutine()
    {
        // Round-robin cursor. It advances once per frame in which the list is not empty and is
        // wrapped each pass, since the list can shrink between frames.
        int nextServerIndex = 0;
        while (true)
        {
            // Uses the sorted but unfiltered listings, so hidden servers keep getting pinged as
            // well.
            List<GameMatchInfo> sortedList = SortedList;
            if (sortedList.Count > 0)
            {
                nextServerIndex = nextServerIndex%sortedList.Count;

                GameMatchInfo gameMatchInfo = sortedList[nextServerIndex];

                // At most one ping is awaited at a time. A fresh listing is skipped and the cursor
                // moves on in the next frame.
                if (gameMatchInfo.TimeSinceLastPing > PingRefreshRate)
                {
                    var pingResult = new ValueWrapper<int>(0);
                    yield return ActiveGameDiscoveryService.DoGetPing(gameMatchInfo.GameMatch, MaxPing, pingResult);

                    // A result of -1 from the service is stored as PingUnknown. The time stamp is
                    // updated either way, so a failed server is not retried until the refresh
                    // interval passes again.
                    gameMatchInfo.SetPing((pingResult.Value != -1) ? pingResult.Value : GameMatchInfo.PingUnknown);
                    gameMatchInfo.SetLastPingTime(Time.unscaledTime);
                }
                ++nextServerIndex;
            }
            // Yields one frame per step, so pinging visits at most one listing per frame.
            yield return null;
        }
        // ReSharper disable once FunctionNeverReturns - fire and forget
    }

    private void UpdateSetScopeButtonUi()
    {
        m_SetScopeButton.ButtonText.text = GetScopeButtonTitle(ActiveGameDiscoveryServiceType);

        // If the tooltip is already open, it is shown again so it picks up the text for the new
        // scope from GetToolTipText.
        if (m_SetScopeToolTip.Showing())
        {
            m_SetScopeToolTip.ShowToolTip();
        }
    }

    private void UpdateSetPlayersButtonUi()
    {
        m_SetPlayesButton.ButtonText.text = string.Format("{0}: {1}", TextManager.GetLoc("PLAYER_FILTER_LABEL"),
            GetPlayerFilterTitle(m_IgnoreFull));

        // Same re-show as for the scope tooltip, so the players tooltip follows the new
        // ignore-full state.
        if (m_SetPlayersToolTip.Showing())
        {
            m_SetPlayersToolTip.ShowToolTip();
        }
    }

    private static string GetPlayerFilterTitle(bool ignoreFull)
    {
        string playerFilterToken = ignoreFull
            ? "SERVER_LIST_PLAYERS_IGNORE_FULL"
            : "SERVER_LIST_PLAYERS_ANY";
        string locPlayerFilter = TextManager.GetLoc(playerFilterToken);
        return locPlayerFilter;
    }

    private static string GetScopeTitle(GameDiscoveryServiceType serviceType)
    {
        string discoveryServiceTypeToken;
        // Falls back to the enum name when the type has no localisation token.
        return DiscoveryServiceTypeNameTokens.TryGetValue(serviceType, out discoveryServiceTypeToken)
            ? TextManager.GetLoc(discoveryServiceTypeToken)
            : serviceType.ToString();
    }

    private static string GetScopeButtonTitle(GameDiscoveryServiceType serviceType)
    {
        string locScopeType = GetScopeTitle(serviceType);
        return string.Format("{0}: {1}", TextManager.GetLoc("SERVER_TYPE_LABEL"), locScopeType);
    }

    /// <summary>
    /// Reconciles the page with the listings every frame, after discovery events and clicks in the
    /// same frame have been handled.
    /// </summary>
    private void LateUpdate()
    {
        UpdateDisplayedServers();
    }

    private void UpdateDisplayedServers()
    {
        bool changed = false;
        List<GameMatchInfo> fullList = FilteredSortedList;
        // If m_Top has moved past the end, for example because filtering shrank the list, the page
        // is emptied. m_Top itself is not reset here.
        if (m_Top >= fullList.Count)
        {
            ServerListUi.ClearList();
            return;
        }

        List<GameMatchInfo> subSortedList = fullList.GetRange(m_Top, fullList.Count - m_Top);

        // For example, with 15 filtered listings, m_Top 12 and a page size of 12, the remaining
        // slice has 3 listings, so 3 elements are kept.
        int numDisplayed = Math.Min(m_MaxServersPerPage, subSortedList.Count);

        int numToRemove = ServerListUi.Count() - numDisplayed;

        // Removes the surplus elements from the front, highest index first, so earlier removals do
        // not shift the indexes still to be removed. The rebind loop below then puts the right
        // data into whatever elements remain.
        for (int toDestroy = numToRemove - 1; toDestroy >= 0; --toDestroy)
        {
            ServerListUi.RemoveElement(toDestroy);
        }

        int spawnItems = numDisplayed - ServerListUi.Count();
        // At most one element is added per frame, so an empty page of 12 fills over 12 frames.
        // Because of this, the element count never exceeds the slice length, so the indexing below
        // stays in range.
        if (spawnItems > 0)
        {
            int index = numDisplayed - spawnItems;
            GameMatchInfo gameMatch = subSortedList[index];
            AddListUiElement(gameMatch);
            changed = true;
        }

        // Rebinds only those elements whose listing reference differs from the slice at the same
        // position. This catches reordering, paging and listings replaced by OnServerFound.
        for (int idx = 0; idx < ServerListUi.Count(); idx++)
        {
            var gameMatchListUi = ServerListUi.GetElement(idx).GetComponent<GameServerListElementUi>();
            GameMatchInfo newMatchInfo = subSortedList[idx];

            // ReSharper disable RedundantCast - Keep GameObject comparisons separate
            if ((object)gameMatchListUi.GetItemData() != (object)newMatchInfo)
                // ReSharper restore RedundantCast
            {
                gameMatchListUi.SetListElementData(newMatchInfo);
                changed = true;
            }
        }

        // Selection highlights are recomputed only when an element was added or rebound.
        if (changed)
        {
            UpdateSelected();
        }
    }

    private void AddListUiElement(GameMatchInfo gameMatch)
    {
        var gameServerListElementUi = ServerListUi.NewListElement().GetComponent<GameServerListElementUi>();
        gameServerListElementUi.GameMatchInfo = gameMatch;
        // Click events from the element come back to OnItemClicked on this panel.
        gameServerListElementUi.ListElementEvents = this;
    }

    public void UpdateSelected()
    {
        foreach (RectTransform child in ServerListUi.ListElements)
        {
            // Compares by server ID rather than by reference, because OnServerFound replaces
            // listing objects. The highlight follows the server across those replacements.
            string selectedServerId = (SelectedMatch != null) ? SelectedMatch.GetServerId() : null;
            var listElementUi = child.GetComponent<GameServerListElementUi>();
            listElementUi.SetSelected(listElementUi.GameMatchInfo.GameMatch.GetServerId() == selectedServerId);
        }
    }

    private void ClearList()
    {
        SelectedServer = null;
        m_Top = 0;
        // Empties the data, the page position and the selection together, so no stale index or
        // selection outlives the listings.
        GameServerListings.Clear();
        ServerListUi.ClearList();
    }

    protected override void OnMenuPanelDisable()
    {
        // Cleanup is skipped while the application is quitting. The base disable still runs.
        if (!Manager.ApplicationQuitting)
        {
            ShowScopePopup(false);
            ShowPlayersPopup(false);
            HideServerOptionsPopUp();

            StopListeningForGames();
            ClearList();
        }

        base.OnMenuPanelDisable();
    }

    private void StartListeningForGames()
    {
        // Does nothing while the panel is inactive or the service is missing. OnMenuPanelEnable
        // subscribes again when the panel is shown.
        if (gameObject.activeInHierarchy && ActiveGameDiscoveryService != null)
        {
            ActiveGameDiscoveryService.Refresh();
            Debug.LogFormat("Start listening for games on {0}", ActiveGameDiscoveryServiceType);
            ActiveGameDiscoveryService.GameServerFound += OnServerFound;
        }
    }

    private void StopListeningForGames()
    {
        if (ActiveGameDiscoveryService != null)
        {
            Debug.LogFormat("Stop listening for games on {0}", ActiveGameDiscoveryServiceType);
            ActiveGameDiscoveryService.GameServerFound -= OnServerFound;
        }
    }

    private bool FilterMatch(IGameMatch gameMatch)
    {
        // A server passes only if its name contains the filter text (ignoring case, and only when
        // text is entered), its option flags pass MatchFlags, and it is not full while ignore-full
        // is on.
        if (!string.IsNullOrEmpty(ServerNameFilter) &&
            !gameMatch.GetServerName().ContainsIgnoreCase(ServerNameFilter))
            return false;
        if (!MatchFlags(gameMatch.GetServerFlags()))
            return false;
        if (m_IgnoreFull && SrNetworkManager.MatchFull(gameMatch))
            return false;
        return true;
    }

    private bool MatchFlags(int serverFlags)
    {
        // XOR marks bits where the server and filter disagree, NOT turns these into agreement
        // bits, OR forgives ignored bits, and all masked option bits must then be 1. For example,
        // with server 01, filter 11, ignored 10 and mask 11: XOR is 10, NOT gives low bits 01, OR
        // gives 11, which equals the mask, so the server passes.
        return ((~(serverFlags ^ m_ServerFilterFlags) | m_IgnoredFilterFlags) & SrNetworkManager.ServerOptionsMask) ==
               SrNetworkManager.ServerOptionsMask;
    }

    private void OnServerFound(IGameMatch gameMatch)
    {
        // Listings are keyed by server ID, so a repeat report updates its entry instead of adding
        // a duplicate.
        GameMatchInfo existingMatch =
            GameServerListings.Find(serverListing => serverListing.GameMatch.GetServerId() == gameMatch.GetServerId());

        if (FilterMatch(gameMatch))
        {
            // A fresh wrapper is built on every report. Only the ping value and last ping time are
            // carried over from the existing entry; a new server starts with PingUnknown.
            var gameMatchInfo = new GameMatchInfo(gameMatch);

            if (existingMatch == null)
            {
                gameMatchInfo.SetPing(GameMatchInfo.PingUnknown);
                GameServerListings.Add(gameMatchInfo);
            }
            else
            {
                gameMatchInfo.SetLastPingTime(existingMatch.LastPingTime);
                gameMatchInfo.SetPing(existingMatch.GetPing());
                GameServerListings.Replace(existingMatch, gameMatchInfo);
            }
        }
        else if (existingMatch != null)
        {
            GameServerListings.Remove(existingMatch);
        }
    }

    public void OnItemClicked(ListElementUi<GameMatchInfo> selectedListElement)
    {
        // Setting the selection also updates the join button.
        SelectedServer = selectedListElement.GetItemData();
        UpdateSelected();
    }

    public void OnItemSelected(ListElementUi<GameMatchInfo> selectedListElement)
    {
    }

    protected string GetOptionPopupTitle(BroadcastServerOptions option)
    {
        switch (option)
        {
            case BroadcastServerOptions.IronmanMode:
                return TextManager.GetLoc("MENU_OPTIONS_IronmanMode");
            case BroadcastServerOptions.UberDamage:
                return TextManager.GetLoc("MENU_OPTIONS_UberDamage");
            case BroadcastServerOptions.RealtimeWithPause:
                return TextManager.GetLoc("MENU_OPTIONS_RealtimeWithPause");
            default:
                // Every option other than the three listed gets the password-protected title.
                return TextManager.GetLoc("PASSWORD_PROTECTED");
        }
    }

    /// <summary>
    /// Supplies text for the two filter buttons' tooltips from the current scope and ignore-full
    /// state. Any other object gets null.
    /// </summary>
    public string GetToolTipText(GameObject go)
    {
        if (go == m_SetScopeButton.gameObject)
        {
            string discoveryServiceTypeToken;
            if (DiscoveryServiceTypeToolTipTokens.TryGetValue(ActiveGameDiscoveryServiceType,
                    out discoveryServiceTypeToken))
            {
                return TextManager.GetLoc(discoveryServiceTypeToken);
            }
            return ActiveGameDiscoveryServiceType.ToString();
        }
        if (go == m_SetPlayesButton.gameObject)
        {
            string playerCountsToken = m_IgnoreFull
                ? "SERVER_LIST_PLAYERS_IGNORE_FULL_TOOLTIP"
                : "SERVER_LIST_PLAYERS_ANY_TOOLTIP";
            return TextManager.GetLoc(playerCountsToken);
        }
        return null;
    }
    #endregion
}
