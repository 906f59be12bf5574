/*
 * Runs the game's screen-space interface. At Start it clones every configured UI prefab onto the
 * main canvas, the overlay canvas or a separate sprite root, and keeps the clones in fields that
 * the rest of the game reaches through getters and Show methods. InstantiateOnCanvas is the shared
 * entry point and orders new canvas children by their template's local z. Per frame it only
 * flushes batched damage numbers and watches for full-screen changes. Main-menu, intro, outro,
 * credits and modal-box flows run as coroutines that switch the HUD, input handling and
 * sprite-root visibility around them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIManager : MonoBehaviour, UIOwner
{
    /// <summary>
    /// Folder name used twice: as the Resources subfolder for built-in logos, and as the subfolder
    /// of the app data folder for user logos.
    /// </summary>
    public const string ResourcesLogos = "Logos";
    /// <summary>
    /// Most public UI fields below start out as prefab references set in the inspector.
    /// CreateCanvas replaces many of them in place with their live clones. The exceptions are
    /// m_UiCanvasManager and m_MainMenuUi, whose clones go into separate Instance fields.
    /// </summary>
    public Transform m_Intro;
    public Transform m_Outro;
    public UIEntityTracker m_AgentTracker_template;
    public EntityTrackerUi m_EntityTrackerTemplate;
    public Transform m_WorldSpaceEntityTrackerUI;
    public UIEntityTracker m_CivTracker_template;
    public UIEntityTracker m_NetworkNodeTracker_template;
    public RectTransform m_DebugText_template;
    public RectTransform m_BobBox;
    public Transform m_DeathPanel;
    public RectTransform m_Options;
    public RectTransform m_TextWindow;
    public RectTransform m_Toggle;
    public RectTransform m_DebugText;
    public UiCanvasManager m_UiCanvasManager;
    public Transform m_UISprites;
    public EventSystem m_Events;
    public Canvas m_OverlayCanvas;
    public UiPrefabContainer m_EntityInfoPanelUi;
    public ToolTipUi m_ToolTipUi;
    public Popup m_WarningPopup;
    public Popup m_MessagePopup;
    public InputBoxUi m_InputBoxUi; // custom popup for text entry
    public PlayersUi m_PlayersUi;
    public MainMenuUi m_MainMenuUi; // tiny bit wrong to make the 'CanvasUI' = UI view be called on by the EntityBehaviour, and not the other way around.
    public MissionDebriefUi m_MissionDebriefUi;
    public RectTransform m_ResourcesAndMessagesPanel;
    public Transform m_LoadingScreen; // for loading levels.
    public Transform m_BlankScreen;
    public Transform m_MockLoginScreen;
    public TutorialScreen m_TutorialScreen;
    public UIFollower m_TutorialPointer;
    public TutorialPointerEx m_TutorialPointerEx;
    public TutorialDetailPanel m_TutorialDetailPanel;
    public UiPrefabContainer m_IngameControlsUi; //panel holding controls_ui
    public MiniMapUi m_MiniMapUi;
    public string m_SplashSequence;
    public QuestLinkInfoPanelUi m_EntityInfoQuestLinkUi;
    public MapPingPointers m_MapPingPointersUi;
    public RelayBeaconUi m_RelayBeaconEntityUi;
    public AIEntityInfoUi m_AiEntityInfoUi;

    [Tooltip("This sprite is used if a users logo has not yet been configured or the logo file could not be found")]
    public Sprite m_UnknownLogoSprite;
    [Tooltip("This sprite is used if the host logo could not be found on client.")]
    public Sprite m_UnknownHostLogoSprite;
    [Tooltip("Used for join game entry in user list.")]
    public Sprite m_JoinGameSprite;
    /// <summary>
    /// Every tracker made by CreateEntityTracker is added here so DirtyTrackers can reach it.
    /// Nothing in this class removes entries.
    /// </summary>
    readonly List<EntityTrackerUi> m_AllTrackers = new List<EntityTrackerUi>();
    public CreditsUi m_Credits;
    protected CreditsUi m_CreditsInstance;
    protected Assets.Scripts.ui.MainMenu.MainMenuManager m_MainMenuManager;
    protected EntityInfoController m_EntityInfoController;
    public UIHitText m_HitText_template;
    public UIHitText m_FloatingMoneyText;
    [Tooltip("Created at point of failed transaction")]
    public UIFollower m_FailedTransactionNotificationUi;
    public InputControlUi m_ControlUi;
    public PortraitManager m_PortraitManager;
    public BannerMessageUi m_BannerMessageUi;
    public ModelPreviewManager m_ModelPreviewManager;
    public RectTransform m_HudLayout;
    public RectTransform m_ToolTips;
    [Tooltip("CCW angle in degrees of north pointer on maps.")]
    public float m_NorthAngle = 0;
    public static bool m_MousePressHandled;
    protected EventPopUpUi m_EventPopUpUi;
    protected ResourcesUi m_ResourceBarUi;
    protected UiCanvasManager m_UiCanvasManagerInstance;
    protected AgentsHudUi m_AgentsHudUi;
    protected MainMenuUi m_MainMenuUiInstance;
    protected Intro m_IntroInstance;
    protected GameObject m_OutroInstance;
    /// <summary>
    /// Holds one entry per target still waiting for its hit text. DoHitText adds to it and
    /// DoHitTextLogic drains it each frame.
    /// </summary>
    readonly List<RectTransform> toggles = new List<RectTransform>();
    Popup m_SubtitlePopup;

    public Assets.Scripts.ui.MainMenu.MainMenuUi GetMainMenuUi()
    {
        return m_MainMenuUiInstance;
    }
    public UnityEngine.UI.Button GetToggleMainMenuButton()
    {
        return m_ResourceBarUi.ToggleMainMenuButton;
    }
    public BugReportingUi GetInGameControlsUi()
    {
        return m_IngameControlsUi.GetComponentInInstance<BugReportingUi>(false);
    }
    public AgentsHudUi AgentsHudUi
    {
        get
        {
            return m_AgentsHudUi;
        }
    }
    public MissionDebriefUi MissionDebriefUi
    {
        get
        {
            return m_MissionDebriefUi;
        }
    }
    public MapPingPointers MapPingPointersUi
    {
        get
        {
            return m_MapPingPointersUi;
        }
    }

    /// <summary>
    /// Runs when Unity constructs the component, so the main menu manager already exists before
    /// Awake and Start.
    /// </summary>
    private UIManager()
    {
        m_MainMenuManager = new Assets.Scripts.ui.MainMenu.MainMenuManager();
    }

    public Canvas UiCanvas
    {
        get
        {
            return UiCanvasManager.Canvas;
        }
    }
    public UiCanvasManager UiCanvasManager
    {
        get
        {
            return m_UiCanvasManagerInstance;
        }
    }
    /// <summary>
    /// Returns false until Start has created the canvas manager, and also while that canvas is
    /// hidden.
    /// </summary>
    public bool IsUiReady()
    {
        return UiCanvasManager != null && UiCanvasManager.IsCanvasVisible();
    }
    public PortraitManager PortraitManager
    {
        get
        {
            return m_PortraitManager;
        }
    }
    public EntityInfoController EntityInfoController
    {
        get
        {
            return m_EntityInfoController;
        }
    }
    public InputControlUi InputControlUi
    {
        get
        {
            return m_ControlUi;
        }
    }
    /// <summary>
    /// While an intro instance exists, subtitles go to the intro's own popup. Otherwise they use
    /// the popup found in the HUD layout.
    /// </summary>
    public Popup SubtitlePopup
    {
        get
        {
            if ( m_IntroInstance )
            {
                return m_IntroInstance.SubtitlePopup;
            }
            return m_SubtitlePopup;
        }
    }
    public InputBoxUi InputBoxUi{get{return m_InputBoxUi;}}
    public Text GetDebugText()
    {
        return m_DebugText.GetComponent<Text>();
    }

    /// <summary>
    /// Sets up services that exist before the canvas. The loading screen is optional, but the blank
    /// screen is cloned without a check and starts hidden. Both preview and portrait managers are
    /// replaced by clones. The object is then subscribed to save reset, player join, leave and
    /// AI-controller changes, and language changes.
    /// </summary>
    private void Awake()
	{
        SaveGame.OnReset += OnReset;
        if (m_LoadingScreen != null)
            m_LoadingScreen = (Transform)Instantiate(m_LoadingScreen);
        m_BlankScreen = (Transform)Instantiate(m_BlankScreen);
        m_BlankScreen.gameObject.SetActive(false);

        if (m_EntityInfoQuestLinkUi)
            m_EntityInfoQuestLinkUi.gameObject.SetActive(false);

        transform.position = new Vector3(0, -1000, 0);

        m_ModelPreviewManager = Instantiate(m_ModelPreviewManager);
        m_PortraitManager = Instantiate(m_PortraitManager);
        Manager.GetNetworkManager().PlayerManager.AiControllerChanged += OnAiControllerChanged;
        Manager.GetNetworkManager().PlayerManager.ReadyPlayerAdded += OnPlayerAdded;
        Manager.GetNetworkManager().PlayerManager.PlayerRemoved += OnPlayerRemoved;
        TextManager.LanguageChangedEvent += OnLanguageChanged;
    }

    /// <summary>
    /// Existing control-request popups are removed first because UpdateAgentRequestPopups only adds
    /// popups that are not already listed. Without the clear, old popups would keep text in the
    /// previous language.
    /// </summary>
    void OnLanguageChanged()
    {
        ClearControlRequestPopups();
        UpdateAgentRequestPopups();
    }

    void OnAiControllerChanged()
    {
        UpdateAgentRequestPopups();
    }

    /// <summary>
    /// Only remote players get a join message. The local player joining is ignored.
    /// </summary>
    private void OnPlayerAdded(IGamePlayer newPlayer)
    {
        if (Manager.LocalPlayer != newPlayer)
        {
            StartCoroutine(RemotePlayerAddedRoutine(newPlayer));
        }
    }

    private void OnPlayerRemoved(IGamePlayer player)
    {
        // A leave message is posted only when the player has a name and the event popup UI has
        // been found.
        if (!string.IsNullOrEmpty(player.PlayerName) && GetEventPopUpUi())
        {
            GetEventPopUpUi().AddActionMessage(string.Format(TextManager.GetLoc("PLAYER_HAS_LEFT"), player.PlayerName));
        }
    }

    /// <summary>
    /// Polls once per frame until the player reports ready, so the join message shows the player's
    /// final name. The loop also stops if the reference is null.
    /// </summary>
    private IEnumerator RemotePlayerAddedRoutine(IGamePlayer newPlayer)
    {
        while (newPlayer != null && !newPlayer.IsReady())
        {
            yield return null;
        }
        if (newPlayer != null)
        {
            GetEventPopUpUi().AddActionMessage(string.Format(TextManager.GetLoc("PLAYER_HAS_JOINED"), newPlayer.PlayerName));
        }
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    /// <summary>
    /// The canvas is built in Start rather than Awake. Anything that uses UiCanvas or the
    /// instantiated panels must therefore run after this object's Start.
    /// </summary>
    private void Start()
	{
		CreateCanvas();
	}

	public void OnPressHandler(UIEventListener btn)
	{
    }
    /// <summary>
    /// The info panel is opened only for entities that are neither in the Resistance group nor
    /// controllable. Other selections are ignored here.
    /// </summary>
    public void OnEntitySelected(UID uid)
    {
        if (uid.m_Group != GroupID.Resistance && !uid.m_IsControllable)
        {
            m_EntityInfoController.OnEntitySelected(uid);
        }
    }
    public void OnEntityDeselected(UID uid)
    {
        if (m_EntityInfoController != null)
            m_EntityInfoController.OnEntityDeselected(uid);
    }

    /// <summary>
    /// The template is checked for a CanvasRenderer anywhere below it, inactive children included.
    /// Without one, the tracker is spawned through TrashMan under the sprite root. With one, it
    /// becomes a child of the main UI canvas. The target's name is added to the tracker's name, and
    /// the tracker is registered for DirtyTrackers.
    /// </summary>
    public EntityTrackerUi CreateEntityTracker( Transform target, Vector2 trackerScreenOffset, Vector3 trackerWorldOffset )
    {
        bool hasSpriteRenderer = m_EntityTrackerTemplate.gameObject.GetComponentInChildren<CanvasRenderer>( true ) != null;
        EntityTrackerUi ui = !hasSpriteRenderer
            ? InstantiateOnSpriteCanvas(m_EntityTrackerTemplate, true)
            : InstantiateOnCanvas(m_EntityTrackerTemplate);
        ui.name += "_" + target.name;
        ui.SetTarget( target, trackerScreenOffset, trackerWorldOffset );
        m_AllTrackers.Add( ui );
        return ui;
    }
    /// <summary>
    /// Asks every registered tracker whose own GameObject is active to refresh. Inactive trackers
    /// are skipped.
    /// </summary>
    public void DirtyTrackers()
    {
        foreach ( EntityTrackerUi t in m_AllTrackers )
        {
            if ( t.gameObject.activeSelf )
            {
                t.DirtyUpdate();
            }
        }
    }
    public void Hide()
    {
        m_MiniMapUi.gameObject.SetActive(false);
    }
    public void Show()
    {
        m_MiniMapUi.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clones a template under the main UI canvas, or under the overlay canvas when uiCanvas is
    /// false. The clone keeps the template's scale and z. A null template logs an error and returns
    /// null. The canvas must already exist, so this only works once CreateCanvas has started.
    /// </summary>
    public T InstantiateOnCanvas<T>( T template, bool uiCanvas = true ) where T : Component
    {
        if ( template == null )
        {
            Debug.LogError( "attempt to Insantiate a null template" );
            return null;
        }
        T result = Instantiate( template );
        Canvas canvas = uiCanvas ? UiCanvas : m_OverlayCanvas;
        // Finds where the clone goes among the canvas children. The loop stops at the first child
        // whose local z is below the template's z; if none is, the index ends at childCount and
        // the clone is appended. For example, with children at z 5, 3, 0 and a template at z 3, it
        // stops at index 2, so the clone lands after the existing z 3 child. Children therefore
        // stay in descending z order.
        int firstObjectOnOrAfterDepth = 0;

        for ( ; firstObjectOnOrAfterDepth < canvas.transform.childCount; ++firstObjectOnOrAfterDepth )
        {//sort
            if ( canvas.transform.GetChild( firstObjectOnOrAfterDepth ).localPosition.z < template.transform.localPosition.z )
            {
                break;
            }
        }
        // worldPositionStays is false, so the clone keeps its local layout instead of being moved
        // to keep its world position. Scale and z are then set again from the template.
        result.transform.SetParent( canvas.transform, false );
        result.transform.localScale = template.transform.localScale;
        result.transform.SetSiblingIndex( firstObjectOnOrAfterDepth );
        result.transform.localPosition = new Vector3( result.transform.localPosition.x, result.transform.localPosition.y, template.transform.localPosition.z );

        return result;
    }

    /// <summary>
    /// Puts a component under the m_UISprites root, either taken from the TrashMan pool at the
    /// origin or made by a plain Instantiate. Objects placed here are shown and hidden together by
    /// ShowSprites.
    /// </summary>
    public T InstantiateOnSpriteCanvas<T>( T template, bool useTrashMan ) where T : Component
    {
        if ( template == null )
        {
            Debug.LogError( "attempt to Insantiate a null template for sprite canvas" );
            return null;
        }

        T result;
        if ( useTrashMan )
        {
            result = TrashMan.spawn( template.gameObject, new Vector3(), new Quaternion() ).GetComponent<T>();
        }
        else
        {
            result = Object.Instantiate( template );
        }

        result.gameObject.transform.SetParent( m_UISprites, false );

        return result;
    }

    /// <summary>
    /// The order matters. The canvas manager must exist before any InstantiateOnCanvas call,
    /// because UiCanvas reads it. The overlay canvas must exist before the debug text, which uses
    /// it. m_ToolTips must exist before the tooltip is moved under it. The HUD layout must be
    /// cloned before the AgentsHudUi and subtitle popup are looked up inside it.
    /// </summary>
    protected void CreateCanvas()
    {
        // A new empty root replaces any inspector value. Every sprite-canvas object is placed
        // under it.
        m_UISprites = new GameObject().transform;
        m_UISprites.name = "__Sprites";

        m_UiCanvasManagerInstance = Instantiate(m_UiCanvasManager);
        EnableUiEffects(true);
        m_Events = Instantiate(m_Events);
        m_OverlayCanvas = Instantiate(m_OverlayCanvas);

        m_ToolTips = InstantiateOnCanvas( m_ToolTips, true );
        m_ControlUi = InstantiateOnCanvas(m_ControlUi, true);
        m_ControlUi.gameObject.SetActive(false);

        m_EntityInfoPanelUi = InstantiateOnCanvas(m_EntityInfoPanelUi, true);
        m_EntityInfoPanelUi.gameObject.SetActive(false);
        m_HudLayout = InstantiateOnCanvas(m_HudLayout, true);
        m_HudLayout.gameObject.SetActive(true);
        m_AgentsHudUi = m_HudLayout.gameObject.GetComponentInChildren<AgentsHudUi>(true);

        // The subtitle popup is the first Popup found in the cloned HUD layout, inactive ones
        // included.
        m_SubtitlePopup = m_HudLayout.gameObject.GetComponentInChildren<Popup>(true);
        m_SubtitlePopup.gameObject.SetActive(false);

        m_MapPingPointersUi = InstantiateOnCanvas(m_MapPingPointersUi, true);
        m_MiniMapUi = InstantiateOnCanvas(m_MiniMapUi, true);

        m_MainMenuUiInstance = InstantiateOnCanvas(m_MainMenuUi, true);
        m_MissionDebriefUi = InstantiateOnCanvas(m_MissionDebriefUi, true);
        m_MissionDebriefUi.Show(false);

        m_PlayersUi = InstantiateOnCanvas(m_PlayersUi, true);
        m_PlayersUi.Show(false);

        m_IngameControlsUi = InstantiateOnCanvas(m_IngameControlsUi, true);

        m_ResourcesAndMessagesPanel = InstantiateOnCanvas(m_ResourcesAndMessagesPanel, true);

        m_TutorialDetailPanel = InstantiateOnCanvas( m_TutorialDetailPanel, true );
        m_TutorialDetailPanel.Hide();

        m_ToolTipUi = InstantiateOnCanvas(m_ToolTipUi, true);
        m_ToolTipUi.Hide();
        m_ToolTipUi.transform.SetParent( m_ToolTips, false );

        m_TutorialScreen = InstantiateOnCanvas( m_TutorialScreen, true );
        m_TutorialScreen.Hide();
        m_TutorialPointer = InstantiateOnCanvas( m_TutorialPointer, true );
        m_TutorialPointer.Hide();
        m_TutorialPointerEx = InstantiateOnCanvas( m_TutorialPointerEx, true );
        m_TutorialPointerEx.Hide();

        // Unlike most panels, the input box is cloned with a plain Instantiate and is not placed
        // under a canvas here.
        m_InputBoxUi = Instantiate(m_InputBoxUi);
        m_InputBoxUi.Hide();

        m_BannerMessageUi = InstantiateOnCanvas( m_BannerMessageUi, true );
        m_BannerMessageUi.Hide();

        if ( m_BobBox != null )
        {
            m_BobBox = InstantiateOnCanvas( m_BobBox, true );
        }
        if ( m_TextWindow != null )
        {
            m_TextWindow = InstantiateOnCanvas( m_TextWindow, true );
            // The window is made 0.01 smaller in both dimensions right after cloning.
            m_TextWindow.sizeDelta -= new Vector2( 0.01f, 0.01f );
        }
        if ( m_DebugText_template != null )
        {
            m_DebugText = InstantiateOnCanvas( m_DebugText_template, false );
            m_DebugText.offsetMin = new Vector2( 10.0f, 10.0f );
        }
        // Sets the debug text through GetDebugText, which reads the Text component of m_DebugText.
        // This depends on m_DebugText holding a valid clone.
        GetDebugText().text = string.Empty;

        m_WarningPopup = InstantiateOnCanvas(m_WarningPopup, true);
        m_MessagePopup = InstantiateOnCanvas(m_MessagePopup, true);

        // The event popup UI is looked up anywhere under the main canvas, inactive objects
        // included, so it must come from one of the prefabs cloned above.
        m_EventPopUpUi = UiCanvas.gameObject.GetComponentInChildren<EventPopUpUi>(true);

        m_ResourcesAndMessagesPanel.gameObject.SetActive(true); // needed so the ui bits are found.
        m_ResourceBarUi = m_ResourcesAndMessagesPanel.gameObject.GetComponentInChildren<ResourcesUi>( true );
        m_ResourcesAndMessagesPanel.gameObject.SetActive( false );

        // The info controller wraps the cloned info panel, so OnEntitySelected can only be used
        // after this line.
        m_EntityInfoController = new EntityInfoController(m_EntityInfoPanelUi);

        // Everything starts with the in-game HUD hidden. It is shown later by ShowGameUi(true),
        // for example when the main menu closes during a game.
        ShowGameUi(false);
    }


    /// <summary>
    /// When enabled, the loading screen is moved to the end of its sibling order, so it comes after
    /// anything created since it was last shown.
    /// </summary>
    public void ShowLoadingScreen(bool enable)
    {
        m_LoadingScreen.gameObject.SetActive(enable);
        if (enable)
        {
            m_LoadingScreen.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Shows the blank screen at the end of its sibling order. The text goes into its first Text
    /// child, if it has one. The default text clears any earlier message.
    /// </summary>
    public void ShowBlank(string text = "")
    {
        m_BlankScreen.gameObject.SetActive(true);
        m_BlankScreen.transform.SetAsLastSibling();
        var t = m_BlankScreen.GetComponentInChildren<Text>();
        if(t != null)
        {
            t.text = text;
        }
    }

    public void HideBlank()
    {
        m_BlankScreen.gameObject.SetActive(false);
    }

    public Coroutine DoShowCredits()
    {
        return StartCoroutine(ShowCreditsRoutine());
    }

    /// <summary>
    /// Remembers whether sound effects were muted, mutes them, and restores that exact state at the
    /// end. For example, if they were already muted they stay muted. Any earlier credits are
    /// destroyed and the blank screen is hidden before the new credits are added as the last canvas
    /// child.
    /// </summary>
    IEnumerator ShowCreditsRoutine()
    {
        bool sfxMuted = AudioManager.Get().SFXMuted();
        AudioManager.Get().MuteSFX(true);
        DestroyCredits();
        HideBlank();

        m_CreditsInstance = InstantiateOnCanvas(m_Credits);
        m_CreditsInstance.transform.SetAsLastSibling();
        m_CreditsInstance.gameObject.SetActive(true);

        // The wait ends when the credits report finished, or when the credits object is gone, for
        // example after DestroyCredits runs from a save reset.
        yield return this.WaitUntilTrue(() =>
        {
            return m_CreditsInstance == null || m_CreditsInstance.IsFinished();
        });

        DestroyCredits();
        AudioManager.Get().MuteSFX(sfxMuted);
    }

    /// <summary>
    /// Overload that wraps the width and height in a ResChanger.
    /// </summary>
    public static void SetScreenResolution( int width, int height, bool fullscreen )
    {
        ResChanger rc = new ResChanger { m_Width = width, m_Height = height };
        SetScreenResolution( rc, fullscreen );
    }

    /// <summary>
    /// Applies the resolution and stores it in the user options, then refreshes lighting and saves
    /// the options. If the stored width or height is below 10, it logs the requested size and first
    /// writes 1280x720. The requested size is then written over those values either way.
    /// </summary>
    public static void SetScreenResolution( ResChanger rc, bool fullscreen )
    {
        //define crazy if either dimension is less than 10.
        if ( DebugOptions.Get().m_UserOptions.m_ResWidth < 10.0f || DebugOptions.Get().m_UserOptions.m_ResHeight < 10.0f )
        {
            Debug.LogError( " crazy res saved " + rc.m_Width + " , " + rc.m_Height );
            DebugOptions.Get().m_UserOptions.m_ResHeight = 720;
            DebugOptions.Get().m_UserOptions.m_ResWidth = 1280;
        }
        DebugOptions.Get().m_UserOptions.m_ResHeight = rc.m_Height;
        DebugOptions.Get().m_UserOptions.m_ResWidth = rc.m_Width;
        DebugOptions.Get().m_UserOptions.m_ResFullScreen = fullscreen;
        Screen.SetResolution( DebugOptions.Get().m_UserOptions.m_ResWidth, DebugOptions.Get().m_UserOptions.m_ResHeight, fullscreen );
        Manager.GetLightingManager().ForceUpdate();
        DebugOptions.Get().SaveOptions();
    }

    /// <summary>
    /// Runs every frame: flushes hit texts whose delay has passed, then checks for a change in
    /// full-screen mode.
    /// </summary>
    void Update()
    {
        DoHitTextLogic();
        HandleFullScreenToggle();
    }

    /// <summary>
    /// Last full-screen state seen. OnEnable seeds it so the first Update does not count the
    /// starting mode as a change.
    /// </summary>
    bool m_IsFullScreen;
    /// <summary>
    /// Polls Screen.fullScreen instead of using an event. A change starts the minimap refresh once,
    /// then the new state is recorded.
    /// </summary>
    private void HandleFullScreenToggle()
    {
        if (m_IsFullScreen != Screen.fullScreen)
        {
            OnFullScreenChanged();
            m_IsFullScreen = Screen.fullScreen;
        }
    }

    /// <summary>
    /// Regaining focus while full screen also starts the minimap refresh.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus && Screen.fullScreen)
        {
            Debug.Log("Obtaining focus while in full screen.");
            StartCoroutine(RenderTextureBugFix());
        }
    }

    private void OnFullScreenChanged()
    {
        Debug.LogFormat("Full screen={0}", Screen.fullScreen);
        StartCoroutine(RenderTextureBugFix());
    }

    /// <summary>
    /// Does nothing unless the minimap is visible. Otherwise it waits for the end of a frame, hides
    /// the minimap, waits again and shows it, so the minimap is rebuilt on a later frame than the
    /// display change.
    /// </summary>
    private IEnumerator RenderTextureBugFix()
    {
        if (m_MiniMapUi.IsVisible())
        {
            yield return this.WaitForEndOfFrame(1);
            m_MiniMapUi.Hide();
            yield return this.WaitForEndOfFrame(1);
            m_MiniMapUi.Show(true);
        }
    }

    List<UIManager.HitTextData> m_HitTextDatas = new List<UIManager.HitTextData>();
    /// <summary>
    /// Goes through pending entries and turns those whose due time has come into floating text.
    /// After RemoveAt the index is moved back by one so the entry that slid into this slot is not
    /// skipped. An entry whose target is null is not turned into text.
    /// </summary>
    private void DoHitTextLogic()
    {
        for (int i = 0; i < m_HitTextDatas.Count; i++)
        {
            if (m_HitTextDatas[i].m_Time <= Time.timeSinceLevelLoad &&
                m_HitTextDatas[i].m_Target != null)
            {
                CreateHitText(m_HitTextDatas[i].m_Target, m_HitTextDatas[i].m_Damage, m_HitTextDatas[i].m_hType);
                m_HitTextDatas.RemoveAt(i);
                i--;
            }
        }
    }
    /// <summary>
    /// Adds up the damage a target takes in a short window into one number. The first hit on a
    /// target creates an entry due 0.1 s later, and later hits before it flushes only add damage.
    /// For example, hits of 10 at 2.00 s and 5 at 2.05 s give one entry due at 2.10 s showing
    /// "15.00". Nothing is queued when the option is off, no game is running, or the main menu is
    /// active.
    /// </summary>
    public void DoHitText(Transform target, float damage, HealthType hType = HealthType.Organic)
    {
        if (!DebugOptions.Get().m_UserOptions.m_ShowHitText)
            return;
        // Hit test text results in timeout when host closes app with client still connected?
        if (!Manager.ptr.GameInProgress || GetMainMenuUi().isActiveAndEnabled)
            return;
        HitTextData htd = null;
        for (int i = 0; i < m_HitTextDatas.Count; i++)
        {
            if (m_HitTextDatas[i].m_Target == target)
            {
                htd = m_HitTextDatas[i];
                break;
            }
        }
        if (htd == null)
        {
            htd = new HitTextData();
            htd.m_hType = hType;
            // Only the first hit sets the health type and due time. Later hits in the same window
            // keep them.
            htd.m_Time = Time.timeSinceLevelLoad + 0.1f;
            htd.m_Target = target;
            m_HitTextDatas.Add(htd);
        }
        htd.m_Damage += damage;
    }

    /// <summary>
    /// The number is formatted to two decimals and pulled 2 units up in world space above the
    /// target. Organic damage is red, inorganic grey and structure yellow. Any other health type
    /// keeps the template's color.
    /// </summary>
    void CreateHitText(Transform target, float damage, HealthType hType = HealthType.Organic)
    {
        UIHitText hitText = CreateFloatingText(string.Format("{0:0.00}",damage), m_HitText_template.gameObject);
        hitText.FollowObject(target.gameObject, new Vector2(0, 0), new Vector3(0.0f, 2.0f, 0.0f)); //Changed m_TrackerWorldOffset to 2.0

        if (hType == HealthType.Organic)
        {
            hitText.SetColor(Color.red);
        }
        else if (hType == HealthType.Inorganic)
        {
            hitText.SetColor(Color.grey);
        }
        else if (hType == HealthType.Structure)
        {
            hitText.SetColor(Color.yellow);
        }
    }
    /// <summary>
    /// Takes a pooled text object from TrashMan and puts it under the main canvas without keeping
    /// its world position. The template's scale is applied again after the reparent.
    /// </summary>
    private UIHitText CreateFloatingText(string text, GameObject template)
    {
        UIHitText hitText =
            TrashMan.spawn(template, new Vector3(), new Quaternion()).
                    GetComponent<UIHitText>();
        hitText.transform.SetParent(UiCanvas.transform, false);

        hitText.transform.localScale = template.transform.localScale;
        hitText.SetText(text);
        return hitText;
    }
    /// <summary>
    /// Zero amounts are ignored. Other amounts float from the money field of the resources bar,
    /// colored by whether the amount could be paid.
    /// </summary>
    public void CreateFloatingFundsText( float amount, bool insufficient )
    {
        if (amount == 0) return;
        UIHitText t = CreateFloatingText( string.Format( "{0:F2}", amount ), m_FloatingMoneyText.gameObject );
        t.SetColor( insufficient ? SrColors.CantAfford : SrColors.CanAfford );
        t.FollowObject(m_ResourceBarUi.m_Money.transform, new Vector2(0.0f, 0.0f), new Vector3(0.0f, 0.0f, 0.0f));
    }

    /// <summary>
    /// Returns the shared tooltip, moved to the end of the tooltip container so it draws above its
    /// siblings. When newInstance is true, it returns a fresh clone placed at the end of m_ToolTips
    /// instead.
    /// </summary>
    public ToolTipUi GetToolTipUi(bool newInstance = false)
    {
        if (newInstance)
        {
            ToolTipUi ret = InstantiateOnCanvas(m_ToolTipUi, m_ToolTipUi.transform);
            ret.transform.SetParent( m_ToolTips, false );
            ret.transform.SetAsLastSibling();
            return ret;   
        }
        m_ToolTipUi.transform.SetAsLastSibling();
        return m_ToolTipUi;
    }

    /// <summary>
    /// Returns the shared pointer, or a new canvas clone of it when newInstance is true. Clones are
    /// not tracked by this class.
    /// </summary>
    public UIFollower GetTutorialPointer( bool newInstance = false )
    {
        if ( newInstance )
        {
            UIFollower ret = InstantiateOnCanvas( m_TutorialPointer, m_TutorialPointer.transform );
            return ret;
        }
        return m_TutorialPointer;
    }
    
    public TutorialPointerEx GetTutorialPointerEx( bool newInstance = false )
    {
        if ( newInstance )
        {
            TutorialPointerEx ret = InstantiateOnCanvas( m_TutorialPointerEx, m_TutorialPointerEx.transform );
            return ret;
        }
        return m_TutorialPointerEx;
    }

    public TutorialDetailPanel GetTutorialDetailPanel(bool newInstance = false)
    {
        if (newInstance)
        {
            TutorialDetailPanel ret = InstantiateOnCanvas(m_TutorialDetailPanel, m_TutorialDetailPanel.transform );
            return ret;
        }
        return m_TutorialDetailPanel;
    }
    
    /// <summary>
    /// Null until CreateCanvas finds the event popup UI under the canvas.
    /// </summary>
    public EventPopUpUi GetEventPopUpUi()
    {
        return m_EventPopUpUi;
    }

    /// <summary>
    /// _minTime is passed to the popup with the text. It defaults to 3.
    /// </summary>
    public void ShowWarningPopup(string warningText, float _minTime = 3.0f)
    {
        m_WarningPopup.Show(warningText, _minTime);
    }
    public void ShowMessagePopup(string warningText, float _minTime = 3.0f)
    {
        m_MessagePopup.Show(warningText, _minTime);
    }

    /// <summary>
    /// Goes through SubtitlePopup, so during an intro the text appears on the intro's popup. An
    /// autoHideTime of 0 is the default.
    /// </summary>
    public void ShowSubtitle(string subtitleText, float autoHideTime = 0.0f)
    {
        SubtitlePopup.Show(subtitleText, autoHideTime);
    }
    public void ShowSubtitle(string subtitleText, float autoHideTime, Color textColor)
    {
        SubtitlePopup.Show(subtitleText, autoHideTime, textColor);
    }
    public void HideSubtitle()
    {
        SubtitlePopup.Hide();
    }

    /// <summary>
    /// Ignored while the main menu is busy. Otherwise it starts opening the menu without waiting
    /// for it, then switches to the system panel's load page.
    /// </summary>
    public void ShowLoadGames()
    {
        if ( GetMainMenuUi().IsBusy )
        {
            return;
        }
        DoShowMainMenu( true );
        GetMainMenuUi().ShowSystem();
        GetMainMenuUi().SystemPanelUi.ShowLoadGames();
    }

    public void ShowLoadMpGame( SaveGameListElementData _selectedSaveGame )
    {
        if(GetMainMenuUi().IsBusy)
        {
            return;
        }
        DoShowMainMenu( true );
        GetMainMenuUi().ShowLoadMpGame(_selectedSaveGame);
    }

    public void ShowSaveGames()
    {
        if ( GetMainMenuUi().IsBusy )
        {
            return;
        }
        DoShowMainMenu( true );
        GetMainMenuUi().ShowSystem();
        GetMainMenuUi().SystemPanelUi.ShowSaveGames();
    }

    /// <summary>
    /// Resets the idle timer even when the call is then ignored because the main menu is busy. The
    /// debrief is put on top of the canvas, and the game input UI is active only while the debrief
    /// is hidden. Hiding the debrief clears completed quests.
    /// </summary>
    public void ShowMissionDebrief( bool show )
    {
        Manager.GetInputControl().ResetIdleTime();
        if ( GetMainMenuUi().IsBusy ) //disallow using this while main menu is in use!
        {
            return;
        }
        m_MissionDebriefUi.Show( show );
        m_MissionDebriefUi.transform.SetAsLastSibling();
        UpdateSpriteVisibility();
        InputControlUi.gameObject.SetActive( !show );
        if ( !show )
        {
            Manager.GetQuestManager().ClearCompletedQuests();
        }
    }

    /// <summary>
    /// Sprites under m_UISprites are shown only when none of the main menu, the mission debrief,
    /// the loading screen or the input box is active.
    /// </summary>
    private void UpdateSpriteVisibility()
    {
        ShowSprites(!GetMainMenuUi().gameObject.activeSelf && !
                     m_MissionDebriefUi.gameObject.activeSelf && !
                     m_LoadingScreen.gameObject.activeSelf && !
                     m_InputBoxUi.gameObject.activeSelf);
    }

    private void ShowSprites( bool show )
    {
        if ( m_UISprites != null )
            m_UISprites.gameObject.SetActive( show );
    }

    public bool UiEffectsOn()
    {
        return UiCanvasManager.EffectsOn;
    }

    public void EnableUiEffects( bool enableEffects )
    {
        if ( enableEffects )
        {
            UiCanvasManager.EnableEffects();
        }
        else
        {
            UiCanvasManager.DisableEffects();
        }
    }

    private void OnEnable()
    {
        m_IsFullScreen = Screen.fullScreen;
    }

    /// <summary>
    /// Resets the idle timer, then opens or closes the main menu as a coroutine the caller can
    /// yield on.
    /// </summary>
    public Coroutine DoToggleMainMenu()
    {
        Manager.GetInputControl().ResetIdleTime();
        return StartCoroutine( ToggleMainMenuRoutine() );
    }

    /// <summary>
    /// Does nothing while the menu is busy. Otherwise it flips the menu's visibility and waits for
    /// the show or hide to finish. During a game, closing the menu brings the HUD back and opening
    /// it hides the HUD. Outside a game the HUD is left alone. The toggle sound plays in both
    /// directions.
    /// </summary>
    private IEnumerator ToggleMainMenuRoutine()
    {
        if (GetMainMenuUi().IsBusy)
        {
            yield break;
        }
        bool showMainMenu = !GetMainMenuUi().Visble();
        yield return DoShowMainMenu( showMainMenu );
        if ( !showMainMenu && Manager.ptr.GameInProgress )
        {
            ShowGameUi( true );
        }
        else if ( showMainMenu && Manager.ptr.GameInProgress )
        {
            ShowGameUi( false );
        }
        Manager.GetAudioManager().Play( Manager.GetAudioManager().m_ToggleMainMenu );
    }

    /// <summary>
    /// If the menu is closed, the toggle coroutine is started but not awaited, so the mail page is
    /// chosen right away while the menu animates open. The same pattern is used by the other Show
    /// methods below.
    /// </summary>
    public void ShowMail(int messageId = -1)
    {
        if ( !GetMainMenuUi().gameObject.activeSelf )
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowMail(messageId);
    }

    public void ShowSkills()
    {
        if (!GetMainMenuUi().gameObject.activeSelf)
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowSkills();
    }

    public void ShowAgentsAssignmentPanel()
    {
        if (!GetMainMenuUi().gameObject.activeSelf)
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowAgentsAssignmentPanel();
    }

    public void ShowLoginPage()
    {
        if (!GetMainMenuUi().gameObject.activeSelf)
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowLoginPage();
        Manager.GetLightingManager().ForceUpdate();
    }

    /// <summary>
    /// Waits for the menu's show animation only when Show returns a coroutine. After that, map
    /// titles follow the menu's visibility and the menu is moved to the end of its sibling order.
    /// </summary>
    IEnumerator ShowMainMenuRoutine(bool show)
    {
        Coroutine animCoroutine = GetMainMenuUi().Show(show);

        if (animCoroutine != null)
        {
            yield return animCoroutine;
        }

        // show map screen titles
        Manager.ptr.m_MapTitles.gameObject.SetActive(show);

        GetMainMenuUi().transform.SetAsLastSibling();
    }

    public Coroutine DoShowMainMenu(bool show)
    {
        return StartCoroutine(ShowMainMenuRoutine(show));
    }

    /// <summary>
    /// Uses the game input UI's active state as the test for whether the in-game HUD is visible.
    /// </summary>
    public bool GameUiVisible()
    {
        return m_ControlUi.gameObject.activeSelf;
    }

    /// <summary>
    /// Switches the whole in-game HUD together: input UI, controls, resources panel, agent HUD,
    /// ping pointers, game overlay and the sprite root. The minimap is shown only when _show is
    /// true and the user's minimap option is on. Showing the HUD also resets the idle timer.
    /// </summary>
    public void ShowGameUi( bool _show )
    {
        if(_show)
        {
            Manager.GetInputControl().ResetIdleTime();
        }
        m_ControlUi.gameObject.SetActive(_show);

        m_IngameControlsUi.gameObject.SetActive(_show);
        m_ResourcesAndMessagesPanel.gameObject.SetActive( _show );
        m_AgentsHudUi.Show(_show); 
        m_MiniMapUi.Show(_show && DebugOptions.GetUser().m_MMapEnabled);
        m_MapPingPointersUi.gameObject.SetActive(_show);

        UiCanvasManager.SetGameOverlay(_show);

        // hide sprite canvas when controls are hidden
        ShowSprites(_show);
    }


    public bool UiCanvasVisible()
    {
        return UiCanvasManager.gameObject.activeSelf;
    }
    /// <summary>
    /// Sets the canvas active state only when it differs from the requested one.
    /// </summary>
    public void ShowUiCanvas(bool show)
    {
        if (UiCanvasManager.gameObject.activeSelf != show)
            UiCanvasManager.gameObject.SetActive(show);
    }
    	
    /// <summary>
    /// Ignored while the menu is busy. If the map panel is not active in the hierarchy, the mission
    /// screen opens. If it is already active, the menu is toggled, which closes it.
    /// </summary>
    public void ToggleMap()
    {
        if (GetMainMenuUi().IsBusy)
        {
            return;
        }
        if ( !GetMainMenuUi().m_MapPanelUi.gameObject.activeInHierarchy )
        {
            ShowMissionScreen();
        }
        else
        {
            DoToggleMainMenu();
        }
    }
    
    public void ShowMissionScreen()
    {
        if (!GetMainMenuUi().gameObject.activeSelf)
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowMap();
    }

    public void ShowCloneScreen( AgentAI.AgentClass agentClass = AgentAI.AgentClass.NONE )
    {
        if ( !GetMainMenuUi().gameObject.activeSelf )
        {
            DoToggleMainMenu();
        }
        GetMainMenuUi().ShowClone(agentClass);
    }
    
	/// <summary>
	/// Sets the displayed quest first, then opens the map only if it is not already showing. If the
	/// map is already open, it just shows the new quest.
	/// </summary>
	public void ShowQuest(QuestElement q)
    {
        Manager.GetQuestManager().SetCurrentDisplayQuest( q );
        if ( !GetMainMenuUi().m_MapPanelUi.gameObject.activeInHierarchy )
        {
            if ( !GetMainMenuUi().gameObject.activeSelf )
            {
                DoToggleMainMenu();
            }
            GetMainMenuUi().ShowMap();
        }
    }

    /// <summary>
    /// Switches the main HUD pieces, overlay canvas, tutorial pointers and tooltips together.
    /// Turning on does not force the sprite root on; it goes through UpdateSpriteVisibility, so
    /// sprites stay hidden while a menu, debrief, loading screen or input box is active.
    /// </summary>
    public void ToggleEverything(bool _state)
    {
        m_AgentsHudUi.gameObject.SetActive(_state);
        m_AgentsHudUi.gameObject.SetActive(_state);

        m_TutorialPointer.gameObject.SetActive(_state);
        m_TutorialPointerEx.gameObject.SetActive(_state);
        m_OverlayCanvas.gameObject.SetActive(_state);

        m_IngameControlsUi.gameObject.SetActive(_state);

        m_MapPingPointersUi.gameObject.SetActive(_state);
        m_MiniMapUi.gameObject.SetActive(_state);
        m_ToolTips.gameObject.SetActive(_state);
        m_ResourcesAndMessagesPanel.gameObject.SetActive(_state);

        if (!_state)
        {
            ShowSprites(false);
        } else
        {
             UpdateSpriteVisibility();
        }

    }

    /// <summary>
    /// Depth-first search that checks t itself before its children and returns the first transform
    /// with a matching name. It returns null when nothing in the subtree matches.
    /// </summary>
    private Transform FindChildRecursive(Transform t, string _name)
    {
        if (t.name == _name)
        {
            return t;
        }
        Transform result = null;
        for (int i = 0; i < t.childCount; ++i)
        {
            result = FindChildRecursive(t.GetChild(i), _name);
            if (result != null)
            {
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the string into the window's descendant called "Text", if it has a Text component,
    /// and then flips the window's visibility. The same call both opens and closes the window, and
    /// the text is replaced either way.
    /// </summary>
    public void ToggleTextWindow(string _str)
    {
        Transform t = FindChildRecursive(m_TextWindow.transform, "Text");
        if (t != null && t.GetComponent<Text>())
        {
            t.GetComponent<Text>().text = _str;
        }
        m_TextWindow.gameObject.SetActive(!m_TextWindow.gameObject.activeSelf);
    }

    public void ToggleBob()
    {
        m_BobBox.gameObject.SetActive(!m_BobBox.gameObject.activeSelf);
    }

    public MainMenuManager GetMainMenuManager()
    {
        return m_MainMenuManager;
    }

    public TutorialScreen GetTutorialScreen()
    {
        return m_TutorialScreen;
    }

    public Transform GetMockLoginScreen()
    {
        return m_MockLoginScreen;
    }

    /// <summary>
    /// Saves the main camera's culling mask and sets it to 0 so the camera renders no layers during
    /// the intro. If an intro prefab is set, a blank loading screen covers the clone for two
    /// end-of-frame waits. The intro is then run through SetActiveAndWait and destroyed behind an
    /// empty blank screen, which stays up for the caller to hide. The intro is flagged as seen and
    /// the mask restored even when there is no prefab.
    /// </summary>
    public IEnumerator ShowIntro()
    {
        DestroyIntro();

        int oldCulling = sCamera.main.cullingMask;
        sCamera.main.cullingMask = 0;
        Debug.Log("DBI ShowIntro");
        if (m_Intro != null)
        {
            ShowBlank(TextManager.GetLoc("LOADING_SCREEN_TEXT"));
            Debug.Log("DBI play intro from prefab refed by UIManager");
            m_IntroInstance = ((Transform)Instantiate(m_Intro)).gameObject.GetComponent<Intro>();
            // WaitForEndOfFrame == 1 results in 3 frames. two might work too.
            yield return this.WaitForEndOfFrame(2);
            HideBlank();
            yield return this.SetActiveAndWait(m_IntroInstance.gameObject);
            ShowBlank(string.Empty);
            DestroyIntro();
        }
        Manager.GetProgressionManager().FlagIntroSeen(true);
        sCamera.main.cullingMask = oldCulling;
    }


    private void DestroyIntro()
    {
        if (m_IntroInstance)
        {
            Destroy(m_IntroInstance.gameObject);
            m_IntroInstance = null;
        }
    }

    public Coroutine DoOutroSequence()
    {
        return StartCoroutine(ShowOutroRoutine());
    }

    /// <summary>
    /// Destroys any earlier outro, then clones the outro prefab onto the canvas, runs it through
    /// SetActiveAndWait and destroys it. With no prefab set it finishes at once.
    /// </summary>
    public IEnumerator ShowOutroRoutine()
    {
        DestroyOutro();

        if (m_Outro != null)
        {
            m_OutroInstance = InstantiateOnCanvas(m_Outro).gameObject;
            yield return this.SetActiveAndWait(m_OutroInstance);
            DestroyOutro();
        }
    }

    public void DestroyOutro()
    {
        if (m_OutroInstance)
        {
            Destroy(m_OutroInstance.gameObject);
            m_OutroInstance = null;
        }
    }

    /// <summary>
    /// Loads the prefab named in m_SplashSequence and clones it onto the UI canvas. It returns null
    /// if the resource does not load. The prefab needs a RectTransform.
    /// </summary>
    public GameObject LoadSplashSequence()
    {
        var sequenceTemplate = Manager.LoadPrefabResource(m_SplashSequence) as GameObject;
        if (!sequenceTemplate)
        {
            return null;
        }

        RectTransform instance = InstantiateOnCanvas(sequenceTemplate.GetComponent<RectTransform>());
        return instance.gameObject;
    }

    /// <summary>
    /// Names that contain a directory separator and point to an existing file are read from disk.
    /// Any other name is looked up under Resources/Logos. When no texture is found, a remote client
    /// gets the unknown-host sprite and everyone else gets the unknown-logo sprite. The sprite
    /// spans the whole texture with its pivot at the bottom-left corner.
    /// </summary>
    public Sprite LoadLogoSprite(string logoFileName)
    {
        Texture2D tex;
        if ( logoFileName.Contains( Path.DirectorySeparatorChar ) && File.Exists( logoFileName ) )
        {
            tex = LoadTexture( logoFileName );
        }
        else
        {
            tex = Resources.Load<Texture2D>(ResourcesLogos + "/" + logoFileName);
        }
        if (tex == null)
        {
            return SrNetworkManager.RemoteClient ? m_UnknownHostLogoSprite : m_UnknownLogoSprite;
        }
        var sprite= Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        sprite.name = logoFileName;

        return sprite;
    }

    /// <summary>
    /// Builds sprites for every built-in logo texture first, then for each file in the Logos folder
    /// under the app data folder. Built-in sprites are named after the texture. Disk sprites are
    /// named with their full path, so passing that name to LoadLogoSprite loads the file from disk
    /// again.
    /// </summary>
    public Sprite[] LoadLogoSprites()
    {
        Texture2D[] texs = Resources.LoadAll<Texture2D>(ResourcesLogos);
        var sprites= new List<Sprite>();

        foreach (Texture2D tex in texs)
        {
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            sprite.name = tex.name;

            sprites.Add(sprite);
        }

        // load dynamic game logos from user profile dir
        string directory = Manager.GetAppDataFolder() + Path.DirectorySeparatorChar + ResourcesLogos;

        if ( Directory.Exists( directory ) )
        {
            string[] files = Directory.GetFiles( directory );

            foreach ( var file in files )
            {
                // Each file is handled on its own, so a file that cannot be read only logs an
                // error and the remaining logos still load.
                try
                {
                    Texture2D tex = LoadTexture( file );
                    Sprite sprite = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), Vector2.zero );
                    sprite.name = file;
                    sprites.Add( sprite );
                }
                catch ( Exception ex )
                {
                    Debug.LogError( "Failed to load logo file " + file + " " + ex );
                }
            }
        }


        return sprites.ToArray();
    }

    /// <summary>
    /// Starts from a 1x1 texture. LoadImage then replaces its size and pixels with the decoded
    /// image. ReadAllBytes throws for an unreadable file, which the loop above catches.
    /// </summary>
    private static Texture2D LoadTexture( string logoFile )
    {
        Texture2D tex = new Texture2D( 1, 1 );
        tex.LoadImage( File.ReadAllBytes( logoFile ) );
        return tex;
    }

    public ModelPreviewManager GetModelPreviewManager()
    {
        return m_ModelPreviewManager;
    }

    /// <summary>
    /// Starts the modal input box coroutine. The callback and the InputOk and InputValue queries
    /// give the result once it closes.
    /// </summary>
    public Coroutine DoModalMessageBox( string titleText, string messageText, InputBoxUi.InputBoxTypes messsageBoxType, string okText = null, string cancelText = null, Action<bool> ok = null, Func<string> messageTextFunc = null,string inputValue = "" )
    {
        return StartCoroutine( ModalMessageBoxRoutine( titleText, messageText, messsageBoxType, okText, cancelText, ok, messageTextFunc, inputValue ) );
    }

    IEnumerator ModalMessageBoxRoutine( 
        string titleText, string messageText, InputBoxUi.InputBoxTypes messsageBoxType,
        string okText = null, string cancelText = null, Action<bool> ok = null, Func<string> messageTextFunc = null, string inputText = "")
    {
        // A box that is already open is hidden, and one frame passes before the box is set up
        // again for the new request.
        if (m_InputBoxUi.isActiveAndEnabled)
        {
            m_InputBoxUi.Hide();
            yield return null;
        }

        // Disable input command processing
        bool inputControlEnabled = InputControlUi.gameObject.activeSelf;
        InputControlUi.gameObject.SetActive(false);
        Manager.ptr.DisableKeyCommands();

        m_InputBoxUi.InputBoxType = messsageBoxType;
        m_InputBoxUi.InputFieldLabelText = messageText;
        m_InputBoxUi.InputFieldLabelTextFunc = messageTextFunc;
        m_InputBoxUi.TitleText = titleText;
        m_InputBoxUi.InputText = inputText;
        // A null OK or cancel label falls back to the localised default text.
        m_InputBoxUi.OkButtonText.text = okText ?? TextManager.GetLoc("BUTTON_OK");;
        m_InputBoxUi.CancelButtonText.text = cancelText ?? TextManager.GetLoc("BUTTON_CANCEL");
        // The flag passed to Show is true only while a game is active and multiplayer is not.
        m_InputBoxUi.Show(Manager.GameActive && !Manager.GetNetworkManager().IsMultiplayerActive());
        m_InputBoxUi.transform.SetAsLastSibling();
        UpdateSpriteVisibility();
        // After the wait on the box's object returns, the callback gets IsOk. Input UI, sprite
        // visibility and key commands are then restored in that order.
        yield return this.WaitForActive(m_InputBoxUi.gameObject);

        if (ok != null)
        {
            ok(m_InputBoxUi.IsOk());
        }
        InputControlUi.gameObject.SetActive(inputControlEnabled);
        UpdateSpriteVisibility();
        Manager.ptr.EnableKeyCommands();
    }

    public Coroutine DoWaitForMenuToClose()
    {
        return StartCoroutine(WaitForMenuToCloseRoutine());
    }

    /// <summary>
    /// Polls once per frame until the main menu reports it is no longer visible.
    /// </summary>
    IEnumerator WaitForMenuToCloseRoutine()
    {
        while (GetMainMenuUi().IsVisible())
        {
            yield return null;
        }
    }

    public void ShowPlayersUi()
    {
        m_PlayersUi.gameObject.SetActive( true );
        m_PlayersUi.transform.SetAsLastSibling();
    }

    public bool InputOk()
    {
        return m_InputBoxUi.IsOk();
    }

    /// <summary>
    /// Shows the banner at once if a game is running and the main menu is hidden. Otherwise it
    /// keeps the arguments and shows the banner once both are true.
    /// </summary>
    public void ShowBannerMessage( string heading1, string headingTop = null, string headingBottom = null, float showTime = -1 )
    {
        if (CanShowBanner())
        {
            m_BannerMessageUi.ShowMessage(heading1, headingTop, headingBottom, showTime);
        }
        else
        {
            this.DoWhenTrue(CanShowBanner, () => m_BannerMessageUi.ShowMessage(heading1, headingTop, headingBottom, showTime));
        }
    }

    protected bool CanShowBanner()
    {
        return Manager.ptr.GameInProgress && !GetMainMenuUi().IsVisible();
    }

    public string InputValue()
    {
        return m_InputBoxUi.InputText;
    }


    /// <summary>
    /// Puts the tutorial screen on top and waits on it through Utils.WaitForActive.
    /// </summary>
    private IEnumerator ShowHelpCoroutine()
    {
        GetTutorialScreen().Show();
        GetTutorialScreen().transform.SetAsLastSibling();
        yield return StartCoroutine( Utils.WaitForActive( GetTutorialScreen().gameObject ) );
    }

    public void ShowHelpScreen()
    {
        StartCoroutine( ShowHelpCoroutine() );
    }

    [HideInInspector] public Sprite[] m_VIPTrackerSprites;
    [HideInInspector] public Sprite[] m_EntityTimerSprites;
    [HideInInspector] public Sprite[] m_EntityTrackerSprites;
    [HideInInspector] public Sprite[] m_LanguageSprites;
    public Sprite m_ExpandSprite;
    public Sprite m_CollapseSprite;


    /// <summary>
    /// Uses the enum's integer value as an array index. Values at or past the array length return
    /// null; for example, with 3 sprites, value 3 gives null. The three getters below work the same
    /// way.
    /// </summary>
    internal Sprite GetVIPTrackerSprite( VIPType m_VIPType )
    {
        if ((int)m_VIPType < m_VIPTrackerSprites.Length)
        {
            return m_VIPTrackerSprites[(int)m_VIPType];
        }
        return null;
    }

    internal Sprite GetTimerTrackerSprite(TimerIcons type)
    {
        if ((int)type < m_EntityTimerSprites.Length)
        {
            return m_EntityTimerSprites[(int)type];
        }
        return null; 
    }

    internal Sprite GetTrackerSprite( TrackerIcons type )
    {
        if ((int)type < m_EntityTrackerSprites.Length)
        {
            return m_EntityTrackerSprites[(int)type];
        }
        return null;
    }

    internal Sprite GetLanguageSprite(TextManager.Language language)
    {
        if ( (int)language < m_LanguageSprites.Length )
        {
            return m_LanguageSprites[(int)language];
        }
        return null;
    }

    /// <summary>
    /// Drops all queued hit texts so no damage from before a reset is shown afterwards.
    /// </summary>
    internal void Reset()
    {
        m_HitTextDatas.Clear();
    }

    /// <summary>
    /// Takes a pooled notification and makes it follow the target, using the target's
    /// UIEntityInterface tracker offsets, or zero offsets if there is none. The scale is copied
    /// before the follower is placed under the canvas without keeping its world position.
    /// </summary>
    public void NotifyFailedTransaction( Transform target )
    {
        UIFollower follower = TrashMan.spawn( m_FailedTransactionNotificationUi.gameObject, new Vector3(), new Quaternion() ).GetComponent<UIFollower>();

        UIEntityInterface entityInterface = target.GetComponent<UIEntityInterface>();
        Vector3 offset = entityInterface == null ? Vector3.zero : entityInterface.m_TrackerWorldOffset;
        Vector2 screenOffset = entityInterface == null ? Vector2.zero : entityInterface.m_TrackerScreenOffset;

        follower.transform.localScale = m_FailedTransactionNotificationUi.transform.localScale;
        follower.transform.SetParent( UiCanvas.transform, false );

        follower.FollowObject( target, screenOffset, offset );
    }

    /// <summary>
    /// Called once for each reset pass. Only pass 0 does any work here: it clears the event log,
    /// hides the debrief and players panels, and destroys any credits, intro or outro instance.
    /// </summary>
    public void OnReset( int pass, bool lastPass ) //in memory reboot
    {
        if(pass == 0) // other 9 are in GameObjManager
        {
            m_EventPopUpUi.Clear(); // May want this to be proper in game log!
            m_MissionDebriefUi.Show(false);
            m_PlayersUi.Show(false);
            DestroyCredits();
            DestroyIntro();
            DestroyOutro();
        }
    }
    public void DestroyCredits()
    {
        if ( m_CreditsInstance )
        {
            Destroy( m_CreditsInstance.gameObject );
            m_CreditsInstance = null;
        }
    }

    public Transform GetScanForInfoButton()
    {
        return m_EntityInfoController.GetScanForInfoButton();
    }

    /// <summary>
    /// Syncs the event log with the network's pending agent control requests in two steps. First it
    /// removes each request popup whose agent class and requestor no longer match any pending
    /// request. Then it adds a permanent popup for each request that has none; clicking it opens
    /// the agents assignment panel. The request is stored as the popup's context so later syncs can
    /// match it.
    /// </summary>
    private void UpdateAgentRequestPopups()
    {
        var controlRequests = SrNetworkManager.GetAgentControlRequests();
        GetEventPopUpUi().RemoveAll(delegate (EventPopUpUi.EventPopUpMessage eventPopupMsg)
        {
            return eventPopupMsg.Context is AgentControlRequest && !controlRequests.Any(request
                => ((AgentControlRequest)eventPopupMsg.Context).AgentClass == request.AgentClass &&
                   ((AgentControlRequest)eventPopupMsg.Context).Requestor == request.Requestor);
        });

        foreach (var request in controlRequests)
        {
            var message = TextManager.GetLocAndFilter("MP_WANTS_CONTROL_OF", request.AgentClass, request.Requestor.PlayerName, AgentAI.AgentClassName(request.AgentClass));
            if (!GetEventPopUpUi().Contains(delegate (EventPopUpUi.EventPopUpMessage eventPopupMsg)
                                            {
                                                return eventPopupMsg.Context is AgentControlRequest &&
                                                    ((AgentControlRequest)eventPopupMsg.Context).AgentClass == request.AgentClass &&
                                                    ((AgentControlRequest)eventPopupMsg.Context).Requestor == request.Requestor;
                                            }))
            {
                GetEventPopUpUi().AddActionMessage(
                    message,
                    () => ShowAgentsAssignmentPanel(),
                    EventPopUpUi.EventPopUpMessage.Forever,
                    false,
                    request);
            }
        }
    }

    /// <summary>
    /// Removes every popup whose context is an agent control request, whether or not it is still
    /// pending.
    /// </summary>
    private void ClearControlRequestPopups()
    {
        GetEventPopUpUi().RemoveAll(eventPopupMsg => eventPopupMsg.Context is AgentControlRequest);
    }

    /// <summary>
    /// One pending hit text: the time it is due, the target it follows, the damage added up so far,
    /// and the health type that picks its color.
    /// </summary>
    private class HitTextData
    {
        public float m_Time;
        public Transform m_Target;
        public float m_Damage;
        public HealthType m_hType;
    }
}
