using System;
using System.Collections;
using System.IO;
using Assets.Scripts.Multiplayer;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The game's centre: the one object that hands out the other managers (finding them in the game,
/// or making them when the game has none), holds the game's state and runs its routines: splash,
/// login, intro, main game, outro, credits and logout, which GameSequence calls in turn.
/// </summary>
public class Manager : MonoBehaviour
{
    /// <summary>
    /// The command strings that an event popup message hands to Command when clicked.
    /// </summary>
    public static class ManagerCommands
    {
        public const string ShowWeapons = "ShowWeapons";
        public const string ShowResearch = "ShowResearch";
        public const string OpenPersistantPath = "OpenPersistantPath";
    }

    /// <summary>
    /// What the login asked the main game to start with.
    /// </summary>
    protected enum GameStart
    {
        None,
        NewGame,
        LoadGame,
        JoinGame
    }

    /// <summary>
    /// Performance index 1 means this frame rate or better.
    /// </summary>
    private const float TargetFrameRate = 60f;

    public static readonly Version VersionNone = new Version();

    public static bool ApplicationQuitting;
    public static bool LoggingOut;
    public static bool DisplayingIntro;
    public static bool m_DevModeEnabled;
    public static bool m_UIOn = true;

    private static Manager ms_Ptr;
    private static Version ms_Version;
    private static bool ms_IsResetting;
    private static float ms_PerformanceIndex = 1f;
    private static int ms_PauseCount;
    private static TimeManager.TimeScaler ms_PauseScaler;

    private static UIManager ms_UIManager;
    private static SrNetworkManager ms_NetworkManager;
    private static InputControl ms_InputControl;
    private static ItemManager ms_ItemManager;
    private static AudioManager ms_AudioManager;
    private static sCamera ms_Camera;
    private static ProgressionManager ms_ProgressionManager;
    private static MoneyManager ms_MoneyManager;
    private static QuestManager ms_QuestManager;
    private static Achievements ms_Achievements;
    private static MessageManager ms_MessageManager;
    private static AIWorld ms_AIWorld;
    private static AbilityManager ms_AbilityManager;
    private static LocationManager ms_LocationManager;
    private static WardrobeManager ms_WardrobeManager;
    private static KeyRemapper ms_KeyRemapper;
    private static InfoManager ms_InfoManager;
    private static EffectManager ms_EffectManager;
    private static DMMap ms_MiniMap;
    private static WeaponManager ms_WeaponManager;
    private static SpawnManager ms_SpawnManager;
    private static ColorLibrary ms_ColorLibrary;
    private static LightingManager ms_LightingManager;
    private static Compound ms_GlobalCompound;
    private static PluginManager ms_PluginManager;
    private static MapPing ms_MapPingManager;
    private static FontStyleLibrary ms_FontStyleLibrary;

    [Tooltip("Shown with the main menu: the titles over the map screen")]
    public Transform m_MapTitles;

    [Tooltip("Agent prefabs, indexed by an agent's prefab index when it is cloned")]
    public AgentAI[] m_Agents;

    [Tooltip("Seconds without input before a single player game opens the menu; negative turns it off")]
    public float m_AutoPauseTime = 300f;

    public int m_GameTurn;
    public float m_TimeInNav;
    public DateTime m_BuildDate;

    protected bool m_LoadingApplication = true;
    protected bool m_GameInProgress;
    protected bool m_GameOver;
    protected bool m_GameIsComplete;
    protected bool m_ExitRequested;
    protected bool m_LoadingGame;
    protected float m_LoadingProgress;
    protected GameStart m_GameStart;
    protected int m_LoadSlot;
    protected int m_KeyCommandsDisabled;

    #region Singleton

    public static Manager ptr
    {
        get { return Get(); }
    }

    public static Manager Get()
    {
        if (ms_Ptr == null && !ApplicationQuitting)
        {
            ms_Ptr = FindObjectOfType<Manager>();
            if (ms_Ptr == null)
            {
                ms_Ptr = new GameObject("Manager").AddComponent<Manager>();
            }
        }
        return ms_Ptr;
    }

    /// <summary>
    /// Only asks; unlike Get it never makes a Manager.
    /// </summary>
    public static bool Exists()
    {
        return ms_Ptr != null;
    }

    public static bool IsValid()
    {
        return Exists() && !ApplicationQuitting;
    }

    #endregion

    #region The managers it hands out

    /// <summary>
    /// The one instance in the game: the one the manager itself knows of, else the one in the scene,
    /// else a new one on its own object (none while quitting).
    /// </summary>
    private static T Instance<T>(ref T cache, T current = null) where T : Component
    {
        if (current != null)
        {
            cache = current;
        }
        if (cache == null)
        {
            cache = FindObjectOfType<T>();
            if (cache == null && !ApplicationQuitting)
            {
                cache = new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }
        return cache;
    }

    public static UIManager GetUIManager()
    {
        return Instance(ref ms_UIManager);
    }

    public static SrNetworkManager GetNetworkManager()
    {
        return Instance(ref ms_NetworkManager);
    }

    public SrNetworkManager NetworkManager
    {
        get { return GetNetworkManager(); }
    }

    public static INetworkPlayerManager GetNetworkPlayerManager()
    {
        SrNetworkManager networkManager = GetNetworkManager();
        return networkManager != null ? networkManager.PlayerManager : null;
    }

    public static InputControl GetInputControl()
    {
        return Instance(ref ms_InputControl);
    }

    public static InputControl GetInputManager()
    {
        return GetInputControl();
    }

    public static ItemManager GetItemManager()
    {
        return Instance(ref ms_ItemManager);
    }

    public static AudioManager GetAudioManager()
    {
        return Instance(ref ms_AudioManager, AudioManager.Get());
    }

    public static sCamera GetCamera()
    {
        return Instance(ref ms_Camera);
    }

    /// <summary>
    /// The camera that draws the UI canvas, null before the canvas exists.
    /// </summary>
    public static Camera GetCameraUI()
    {
        UIManager uiManager = GetUIManager();
        if (uiManager == null || uiManager.UiCanvasManager == null)
        {
            return null;
        }
        return uiManager.UiCanvasManager.Camera;
    }

    public static ProgressionManager GetProgressionManager()
    {
        return Instance(ref ms_ProgressionManager);
    }

    public static MoneyManager GetMoneyManager()
    {
        return Instance(ref ms_MoneyManager);
    }

    public static QuestManager GetQuestManager()
    {
        return Instance(ref ms_QuestManager, QuestManager.Get());
    }

    public static SkillManager GetSkillManager()
    {
        return SkillManager.Get();
    }

    /// <summary>
    /// The achievements over the platform's stats and achievements service (GogGalaxy).
    /// </summary>
    public static Achievements GetAchievements()
    {
        if (ms_Achievements == null)
        {
            ms_Achievements = new Achievements(new GogGalaxy(null, null, null));
        }
        return ms_Achievements;
    }

    public static MessageManager GetMessageManager()
    {
        return Instance(ref ms_MessageManager);
    }

    public static AIWorld GetAIWorld()
    {
        return Instance(ref ms_AIWorld, AIWorld.Get());
    }

    public static CloneManager GetCloneManager()
    {
        return CloneManager.Get();
    }

    public static AbilityManager GetAbilityManager()
    {
        return Instance(ref ms_AbilityManager);
    }

    public static LocationManager GetLocationManager()
    {
        return Instance(ref ms_LocationManager);
    }

    public static WardrobeManager GetWardrobeManager()
    {
        return Instance(ref ms_WardrobeManager);
    }

    public static KeyRemapper GetKeyRemapper()
    {
        return Instance(ref ms_KeyRemapper);
    }

    public static InfoManager GetInfoManager()
    {
        return Instance(ref ms_InfoManager);
    }

    public static EffectManager GetEffectManager()
    {
        return Instance(ref ms_EffectManager);
    }

    public static DMMap GetMiniMap()
    {
        return Instance(ref ms_MiniMap, DMMap.instance);
    }

    public static WeaponManager GetWeaponManager()
    {
        return Instance(ref ms_WeaponManager);
    }

    public static SpawnManager GetSpawnManager()
    {
        return Instance(ref ms_SpawnManager, SpawnManager.Get());
    }

    public static ColorLibrary GetColorLibrary()
    {
        return Instance(ref ms_ColorLibrary);
    }

    public static LightingManager GetLightingManager()
    {
        return Instance(ref ms_LightingManager);
    }

    /// <summary>
    /// The UI manager's debug text, null while the UI has none.
    /// </summary>
    public static Text GetDebugText()
    {
        UIManager uiManager = GetUIManager();
        if (uiManager == null || uiManager.m_DebugText == null)
        {
            return null;
        }
        return uiManager.GetDebugText();
    }

    /// <summary>
    /// The compound flagged global, which holds the areas that belong to no other compound.
    /// </summary>
    public static Compound GetGlobalCompound()
    {
        if (ms_GlobalCompound == null)
        {
            foreach (Compound compound in FindObjectsOfType<Compound>())
            {
                if (compound.m_IsGlobalCompound)
                {
                    ms_GlobalCompound = compound;
                    break;
                }
            }
        }
        if (ms_GlobalCompound == null && !ApplicationQuitting)
        {
            ms_GlobalCompound = new GameObject("GlobalCompound").AddComponent<Compound>();
            ms_GlobalCompound.m_IsGlobalCompound = true;
        }
        return ms_GlobalCompound;
    }

    public static PluginManager GetPluginManager()
    {
        return Instance(ref ms_PluginManager);
    }

    public static MapPing GetMapPingManager()
    {
        return Instance(ref ms_MapPingManager, MapPing.Get());
    }

    public static FontStyleLibrary GetFontStyleLibrary()
    {
        return Instance(ref ms_FontStyleLibrary);
    }

    public static string GetAppDataFolder()
    {
        return Application.persistentDataPath;
    }

    public static Object LoadPrefabResource(string resourceName)
    {
        Object resource = Resources.Load(resourceName);
        if (resource == null)
        {
            Debug.LogWarningFormat("Resource {0} not found", resourceName);
        }
        return resource;
    }

    #endregion

    #region Flags and values

    public static bool IsResetting
    {
        get { return ms_IsResetting; }
    }

    public static bool ShowSplash
    {
        get { return !DebugOptions.Get().m_HideSplashScreen; }
    }

    public static bool ShouldSkipTutorial()
    {
        return DebugOptions.GetUser().m_SkipTutorial;
    }

    /// <summary>
    /// The game play options of the user playing, as chosen when the user was made.
    /// </summary>
    private static UserConfiguration GamePlayOptions
    {
        get { return SaveGame.CurrentUser != null ? SaveGame.CurrentUser.UserConfiguration : null; }
    }

    public static bool IronmanMode
    {
        get { return GamePlayOptions != null && GamePlayOptions.IronmanMode; }
    }

    public static bool UberDamage
    {
        get { return GamePlayOptions != null && GamePlayOptions.UberDamage; }
    }

    public static bool RealtimeWithPause
    {
        get { return GamePlayOptions != null && GamePlayOptions.RealtimeWithPause; }
    }

    /// <summary>
    /// Modded once an add-on from outside the game's own assembly (the mods folder) has been loaded.
    /// </summary>
    public static bool Modded
    {
        get
        {
            PluginManager pluginManager = GetPluginManager();
            return pluginManager != null && pluginManager.LoadedPlugins.Exists(p => p.FullPath != typeof(Manager).Assembly.Location);
        }
    }

    /// <summary>
    /// 0..1, smoothed: 1 at the target frame rate or better, lower as frames take longer.
    /// </summary>
    public static float PerformanceIndex
    {
        get { return ms_PerformanceIndex; }
    }

    public static SrGamePlayer LocalPlayer
    {
        get
        {
            INetworkPlayerManager playerManager = GetNetworkPlayerManager();
            return playerManager != null ? playerManager.GetLocalPlayer() : null;
        }
    }

    /// <summary>
    /// The build's version, read from the game's assembly.
    /// </summary>
    public static Version Version
    {
        get
        {
            if (ms_Version == null)
            {
                ms_Version = typeof(Manager).Assembly.GetName().Version ?? VersionNone;
            }
            return ms_Version;
        }
    }

    public static string VersionString
    {
        get { return FormatVersion(Version); }
    }

    public static string FormatVersion(Version version)
    {
        if (version == null || version == VersionNone)
        {
            return "?";
        }
        return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
    }

    public bool BackerSkinsAvailable()
    {
        return DebugOptions.Get().m_BackerOutfitsAvailable;
    }

    public bool BackerSupportAvailable()
    {
        return DebugOptions.Get().m_BackerOutfitsAvailable;
    }

    /// <summary>
    /// No log server here: each line goes to a file named after the table in the app data folder.
    /// </summary>
    public static void SQLMessageLog(string table, string message, bool isError)
    {
        try
        {
            string line = string.Format("{0:u}\t{1}\t{2}\t{3}{4}", DateTime.UtcNow, VersionString, isError ? "ERROR" : "INFO", message, Environment.NewLine);
            File.AppendAllText(Path.Combine(GetAppDataFolder(), table + ".log"), line);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    #endregion

    #region Game state

    public bool LoadingApplication
    {
        get { return m_LoadingApplication; }
    }

    public bool GameInProgress
    {
        get { return m_GameInProgress; }
    }

    public bool GameIsComplete
    {
        get { return m_GameIsComplete; }
    }

    /// <summary>
    /// A game is running and not loading.
    /// </summary>
    public static bool GameActive
    {
        get { return ms_Ptr != null && ms_Ptr.m_GameInProgress && !ms_Ptr.IsLoading(); }
    }

    public static float GameTime
    {
        get { return TimeManager.GameTime; }
    }

    public bool IsLoading()
    {
        InputControl inputControl = GetInputControl();
        return m_LoadingGame || (inputControl != null && inputControl.IsLoading());
    }

    public float GetLoadingProgressPct()
    {
        InputControl inputControl = GetInputControl();
        if (inputControl != null && inputControl.IsLoading())
        {
            return inputControl.GetLoadProgressPct();
        }
        return m_LoadingProgress;
    }

    /// <summary>
    /// Ends the main game when over; complete games go on to the outro and credits.
    /// </summary>
    public void GameOver(bool gameOver, bool gameComplete = false)
    {
        m_GameOver = gameOver;
        m_GameIsComplete = gameOver && gameComplete;
    }

    /// <summary>
    /// Pauses nest: the game runs again after as many UnPause calls.
    /// </summary>
    public static void Pause()
    {
        if (ms_PauseScaler == null)
        {
            ms_PauseScaler = TimeManager.AddTimeScaler(1f);
        }
        ms_PauseCount++;
        ms_PauseScaler.Pause();
    }

    public static void UnPause()
    {
        if (ms_PauseCount > 0)
        {
            ms_PauseCount--;
        }
        if (ms_PauseCount == 0 && ms_PauseScaler != null)
        {
            ms_PauseScaler.Reset();
        }
    }

    public static bool IsPaused()
    {
        return ms_PauseCount > 0;
    }

    /// <summary>
    /// While disabled the manager holds the input focus, so that key queries without a focus fail.
    /// Disables nest like pauses.
    /// </summary>
    public void DisableKeyCommands()
    {
        m_KeyCommandsDisabled++;
        GetInputControl().SetFocus(gameObject);
    }

    public void EnableKeyCommands()
    {
        if (m_KeyCommandsDisabled > 0)
        {
            m_KeyCommandsDisabled--;
        }
        if (m_KeyCommandsDisabled == 0)
        {
            GetInputControl().LoseFocus(gameObject);
        }
    }

    /// <summary>
    /// The game camera's drawing, and its movement and input.
    /// </summary>
    public void EnableGameCamera(bool enableCamera, bool enableInput)
    {
        if (sCamera.main != null)
        {
            sCamera.main.enabled = enableCamera;
        }
        sCamera gameCamera = GetCamera();
        if (gameCamera != null)
        {
            gameCamera.enabled = enableInput;
        }
    }

    public bool GameCameraEnabled()
    {
        return sCamera.main != null && sCamera.main.enabled;
    }

    /// <summary>
    /// Runs a popup message's command; a quest handed along opens on the map.
    /// </summary>
    public static void Command(string command, EventPopUpUi.EventPopUpMessage.IMessageCommandObj commandObj)
    {
        UIManager uiManager = GetUIManager();
        QuestElement quest = commandObj as QuestElement;
        if (quest != null)
        {
            uiManager.ShowQuest(quest);
            return;
        }
        switch (command)
        {
            case ManagerCommands.ShowWeapons:
                OpenMainMenu(uiManager);
                if (uiManager.GetMainMenuUi().ShowLoadOut())
                {
                    uiManager.GetMainMenuUi().MainLoadOutMenuUi.ShowWeapons();
                }
                break;
            case ManagerCommands.ShowResearch:
                OpenMainMenu(uiManager);
                uiManager.GetMainMenuUi().ShowResearch();
                break;
            case ManagerCommands.OpenPersistantPath:
                Application.OpenURL("file://" + GetAppDataFolder());
                break;
            default:
                Debug.LogWarningFormat("Unknown command {0}", command);
                break;
        }
    }

    private static void OpenMainMenu(UIManager uiManager)
    {
        if (!uiManager.GetMainMenuUi().gameObject.activeSelf)
        {
            uiManager.DoToggleMainMenu();
        }
    }

    #endregion

    #region Routines

    /// <summary>
    /// Shows the splash sequence until the player presses its login button.
    /// </summary>
    public Coroutine DoSplash()
    {
        return StartCoroutine(SplashRoutine());
    }

    IEnumerator SplashRoutine()
    {
        GameObject splash = GetUIManager().LoadSplashSequence();
        if (splash == null)
        {
            yield break;
        }
        splash.SetActive(true);
        yield return this.WaitForActive(splash, false);
        Destroy(splash);
    }

    /// <summary>
    /// Re-applies the screen mode once the first frames are drawn, which rebuilds the render
    /// targets that a DX11 device may bring up blank.
    /// </summary>
    public IEnumerator Dx11FixRoutine()
    {
        yield return this.WaitForEndOfFrame(2);
        Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
    }

    /// <summary>
    /// Opens the login page of the main menu and waits until it asks for a game (new, loaded or
    /// joined). A host address, relay match id or Steam lobby given on the command line is joined
    /// at the first login.
    /// </summary>
    public Coroutine DoUserLogin()
    {
        return StartCoroutine(UserLoginRoutine());
    }

    IEnumerator UserLoginRoutine()
    {
        m_GameStart = GameStart.None;
        UIManager uiManager = GetUIManager();
        uiManager.HideBlank();
        uiManager.ShowGameUi(false);
        EnableGameCamera(false, false);
        uiManager.ShowLoginPage();
        GetAudioManager().StartLoginMusic();

        string serverAddress = DebugOptions.Get().m_MPServerAddress;
        string matchId = DebugOptions.Get().m_MPUnityMatchId;
        ulong lobbyId;
        if (!string.IsNullOrEmpty(serverAddress))
        {
            DebugOptions.Get().m_MPServerAddress = string.Empty;
            yield return DoJoinServerRoutine(TcpIpGameMatch.ParseAddress(serverAddress));
        }
        else if (!string.IsNullOrEmpty(matchId))
        {
            DebugOptions.Get().m_MPUnityMatchId = string.Empty;
            yield return DoJoinServerRoutine(UnityGameMatch.ParseUnityGameMatch(matchId));
        }
        else if (ulong.TryParse(DebugOptions.Get().m_MPSteamLobbyId, out lobbyId))
        {
            DebugOptions.Get().m_MPSteamLobbyId = string.Empty;
            ValueWrapper<IGameMatch> lobbyMatch = new ValueWrapper<IGameMatch>(null);
            yield return GetNetworkManager().DoFindSteamMatch(lobbyId, lobbyMatch);
            yield return DoJoinServerRoutine(lobbyMatch.Value);
        }
        yield return this.WaitUntilTrue(() => m_GameStart != GameStart.None);
    }

    /// <summary>
    /// Waits until the login page shows the choice between single and multiplayer.
    /// </summary>
    public Coroutine WaitForGameModePanel()
    {
        return this.WaitUntilTrue(() =>
        {
            MainMenuUi mainMenu = GetUIManager().GetMainMenuUi();
            return mainMenu != null && mainMenu.UserLoginUi.GameModePanelUi.IsVisible();
        });
    }

    /// <summary>
    /// The intro plays before a new game only, unless switched off.
    /// </summary>
    public Coroutine DoIntro()
    {
        return StartCoroutine(IntroRoutine());
    }

    IEnumerator IntroRoutine()
    {
        if (m_GameStart != GameStart.NewGame || DebugOptions.Get().m_HideIntro)
        {
            yield break;
        }
        DisplayingIntro = true;
        yield return StartCoroutine(GetUIManager().ShowIntro());
        DisplayingIntro = false;
    }

    /// <summary>
    /// Asks the main game for a new game.
    /// </summary>
    public void DoNewGame()
    {
        RequestGame(GameStart.NewGame, SaveGame.LegacySlot);
    }

    /// <summary>
    /// Loads the slot: in the running game at once, else as the game the login starts.
    /// </summary>
    public void DoLoadGame(int slot)
    {
        if (m_GameInProgress)
        {
            StartCoroutine(LoadInGameRoutine(() => LoadSlot(slot)));
        }
        else
        {
            RequestGame(GameStart.LoadGame, slot);
        }
    }

    public void DoLoadSpGame(int slot)
    {
        DebugOptions.GetUser().m_MPHost = false;
        DoLoadGame(slot);
    }

    /// <summary>
    /// Hosting a multiplayer game: the login shows the save to host with (null for a new game).
    /// </summary>
    public void DoLoadMpGame(SaveGameListElementData saveGame)
    {
        DebugOptions.GetUser().m_MPHost = true;
        GetUIManager().ShowLoadMpGame(saveGame);
    }

    /// <summary>
    /// Loads the save last loaded or saved, within the running game.
    /// </summary>
    public void DoLoadActive()
    {
        StartCoroutine(LoadInGameRoutine(() => GetInputControl().DoLoadActive()));
    }

    private void RequestGame(GameStart gameStart, int slot)
    {
        m_GameStart = gameStart;
        m_LoadSlot = slot;
    }

    private bool LoadSlot(int slot)
    {
        SaveGame saveGame = SaveGame.Load(slot);
        if (saveGame == null)
        {
            return false;
        }
        GetInputControl().LoadGame(saveGame);
        return true;
    }

    IEnumerator LoadInGameRoutine(Func<bool> startLoad)
    {
        UIManager uiManager = GetUIManager();
        if (uiManager.GetMainMenuUi().gameObject.activeSelf)
        {
            yield return uiManager.DoToggleMainMenu();
        }
        m_LoadingGame = true;
        m_LoadingProgress = 0f;
        uiManager.ShowLoadingScreen(true);
        yield return null;
        if (startLoad())
        {
            yield return this.WaitUntilFalse(() => GetInputControl().IsLoading());
        }
        else
        {
            uiManager.ShowWarningPopup(TextManager.GetLoc("LOAD_GAME"), 5f);
        }
        m_LoadingGame = false;
        uiManager.ShowLoadingScreen(false);
    }

    /// <summary>
    /// The game itself: starts the host (unless joined to one), loads or resets the game, shows
    /// the game UI and runs until the game is over or left.
    /// </summary>
    public Coroutine DoMainGame()
    {
        return StartCoroutine(MainGameRoutine());
    }

    IEnumerator MainGameRoutine()
    {
        if (m_GameStart == GameStart.None)
        {
            yield break;
        }
        UIManager uiManager = GetUIManager();
        SrNetworkManager networkManager = GetNetworkManager();
        InputControl inputControl = GetInputControl();
        m_ExitRequested = false;
        m_LoadingGame = true;
        m_LoadingProgress = 0f;
        uiManager.ShowLoadingScreen(true);
        if (uiManager.GetMainMenuUi().IsVisible())
        {
            yield return uiManager.DoShowMainMenu(false);
        }

        if (m_GameStart != GameStart.JoinGame)
        {
            yield return networkManager.DoStartHost();
            if (networkManager.IsMultiplayerServer())
            {
                // A multiplayer host lists its game (LAN broadcast or relay match, and a Steam lobby).
                networkManager.DoPublishGame();
            }
        }
        m_LoadingProgress = 0.5f;
        m_GameTurn = 0;
        m_GameInProgress = true;
        if (m_GameStart == GameStart.NewGame || (m_GameStart == GameStart.LoadGame && !LoadSlot(m_LoadSlot)))
        {
            inputControl.ResetGame();
            // A new game starts with the agents at the level's spawn points.
            GetAIWorld().SpawnAgents();
        }
        yield return this.WaitUntilFalse(() => inputControl.IsLoading());
        m_LoadingGame = false;
        m_LoadingProgress = 1f;

        uiManager.ShowLoadingScreen(false);
        uiManager.HideBlank();
        uiManager.ShowGameUi(true);
        EnableGameCamera(true, true);
        // A joining player asks for agents on the assignment panel; a host starts owning them.
        if (m_GameStart == GameStart.JoinGame)
        {
            uiManager.ShowAgentsAssignmentPanel();
        }

        yield return this.WaitUntilTrue(() => m_GameOver || m_ExitRequested || (m_GameStart == GameStart.JoinGame && !networkManager.IsNetworkActive));

        m_GameInProgress = false;
        uiManager.ShowGameUi(false);
        EnableGameCamera(false, false);
        if (networkManager.IsNetworkActive)
        {
            yield return StartCoroutine(networkManager.DoShutDown());
        }
    }

    /// <summary>
    /// Leaves the running game for the login; asks first when confirm is set.
    /// </summary>
    public Coroutine DoExitCurrentGame(bool confirm)
    {
        return StartCoroutine(ExitCurrentGameRoutine(confirm));
    }

    IEnumerator ExitCurrentGameRoutine(bool confirm)
    {
        if (!m_GameInProgress)
        {
            yield break;
        }
        if (confirm)
        {
            bool ok = false;
            yield return GetUIManager().DoModalMessageBox(TextManager.GetLoc("CONFIRM"), TextManager.GetLoc("EXIT_CURRENT_GAME"), InputBoxUi.InputBoxTypes.MbOkcancel, null, null, result => ok = result);
            if (!ok)
            {
                yield break;
            }
        }
        m_ExitRequested = true;
        yield return this.WaitUntilFalse(() => m_GameInProgress);
    }

    /// <summary>
    /// Leaves the game (asking first while one runs) and quits.
    /// </summary>
    public Coroutine DoExitApplication()
    {
        return StartCoroutine(ExitApplicationRoutine());
    }

    IEnumerator ExitApplicationRoutine()
    {
        if (m_GameInProgress)
        {
            bool ok = false;
            yield return GetUIManager().DoModalMessageBox(TextManager.GetLoc("CONFIRM"), TextManager.GetLoc("EXIT_CURRENT_GAME"), InputBoxUi.InputBoxTypes.MbOkcancel, null, null, result => ok = result);
            if (!ok)
            {
                yield break;
            }
        }
        if (GetNetworkManager().IsNetworkActive)
        {
            yield return StartCoroutine(GetNetworkManager().DoShutDown());
        }
        Application.Quit();
    }

    /// <summary>
    /// Logs the user out after a game: the world is reset in memory for the next login.
    /// </summary>
    public Coroutine DoLogout()
    {
        return StartCoroutine(LogoutRoutine());
    }

    IEnumerator LogoutRoutine()
    {
        LoggingOut = true;
        GetUIManager().ShowGameUi(false);
        EnableGameCamera(false, false);
        if (GetNetworkManager().IsNetworkActive)
        {
            yield return StartCoroutine(GetNetworkManager().DoShutDown());
        }
        if (m_GameStart != GameStart.None)
        {
            new SaveGame().RestoreFromSave(0);
            GetInputControl().ResetGame();
        }
        m_GameStart = GameStart.None;
        SaveGame.CurrentUser = null;
        yield return null;
        LoggingOut = false;
    }

    public Coroutine DoOutro()
    {
        return GetUIManager().DoOutroSequence();
    }

    public Coroutine DoCredits()
    {
        GetAudioManager().StartCreditsMusic();
        return GetUIManager().DoShowCredits();
    }

    /// <summary>
    /// Saves the running game to the slot and tells the player how it went.
    /// </summary>
    public Coroutine DoSaveGame(int slot)
    {
        return StartCoroutine(SaveGameRoutine(slot));
    }

    IEnumerator SaveGameRoutine(int slot)
    {
        yield return new WaitForEndOfFrame();
        UIManager uiManager = GetUIManager();
        if (GetInputControl().DoSaveGame(slot))
        {
            uiManager.GetEventPopUpUi().AddActionMessage(TextManager.GetLoc("FILE_SAVE_OK"));
        }
        else
        {
            uiManager.ShowWarningPopup(" Save Game FileIO Error ", 10f);
        }
    }

    /// <summary>
    /// Saves to the autosave slot; only where the game is held (not on a remote client).
    /// </summary>
    public void AutoSave()
    {
        if (!GameActive || SrNetworkManager.RemoteClient)
        {
            return;
        }
        if (GetInputControl().DoSaveAuto())
        {
            GetUIManager().GetEventPopUpUi().AddActionMessage(TextManager.GetLoc("AUTOSAVE"));
        }
    }

    /// <summary>
    /// Connects to the match as a client; once connected the login starts the joined game.
    /// </summary>
    public Coroutine DoJoinServerRoutine(IGameMatch gameMatch)
    {
        return StartCoroutine(JoinServerRoutine(gameMatch));
    }

    IEnumerator JoinServerRoutine(IGameMatch gameMatch)
    {
        UIManager uiManager = GetUIManager();
        SrNetworkManager networkManager = GetNetworkManager();
        if (gameMatch == null || m_GameInProgress)
        {
            yield break;
        }
        // A match known by its id alone has no version yet; the host checks it once connected.
        if (gameMatch.GetServerVersion() != VersionNone && !SrNetworkManager.Compatible(gameMatch))
        {
            uiManager.ShowWarningPopup(string.Format("{0} V{1} / V{2}", gameMatch.GetServerName(), FormatVersion(gameMatch.GetServerVersion()), FormatVersion(SrNetworkManager.GetProtocolVersion())), 5f);
            yield break;
        }
        if (SrNetworkManager.MatchFull(gameMatch))
        {
            uiManager.ShowWarningPopup(SrNetworkManager.FormatMatch(gameMatch), 5f);
            yield break;
        }
        yield return networkManager.DoWaitForNetworkDeactivation();
        networkManager.SetMatch(gameMatch);
        uiManager.ShowBlank(networkManager.GetConnectionProgressMsg());
        ValueWrapper<bool> connected = new ValueWrapper<bool>(false);
        yield return networkManager.DoClientConnect(connected, () => ApplicationQuitting);
        uiManager.HideBlank();
        if (!connected.Value)
        {
            uiManager.ShowWarningPopup(SrNetworkManager.FormatMatch(gameMatch), 5f);
            yield break;
        }
        RequestGame(GameStart.JoinGame, SaveGame.LegacySlot);
    }

    /// <summary>
    /// Asks, then has the local player kick the other player.
    /// </summary>
    public Coroutine DoKickPlayer(IGamePlayer player)
    {
        return StartCoroutine(KickPlayerRoutine(player));
    }

    IEnumerator KickPlayerRoutine(IGamePlayer player)
    {
        SrGamePlayer localPlayer = LocalPlayer;
        if (player == null || localPlayer == null || ReferenceEquals(player, localPlayer))
        {
            yield break;
        }
        bool ok = false;
        yield return GetUIManager().DoModalMessageBox(TextManager.GetLoc("MP_KICK"), string.Format(TextManager.GetLoc("KICK_PLAYER"), player.PlayerName), InputBoxUi.InputBoxTypes.MbOkcancel, null, null, result => ok = result);
        if (ok)
        {
            localPlayer.ClientKick(player);
        }
    }

    /// <summary>
    /// Asks for the multiplayer name and hands it to the network manager.
    /// </summary>
    public Coroutine DoConfigurePlayerName()
    {
        return StartCoroutine(ConfigurePlayerNameRoutine());
    }

    IEnumerator ConfigurePlayerNameRoutine()
    {
        UIManager uiManager = GetUIManager();
        SrNetworkManager networkManager = GetNetworkManager();
        string playerName = DebugOptions.GetUser().m_MPPlayerName;
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = networkManager.TryGetDefaultPlayerName(string.Empty);
        }
        bool ok = false;
        yield return uiManager.DoModalMessageBox(TextManager.GetLoc("MULTIPLAYER_PLAYER_NAME"), TextManager.GetLoc("MULTIPLAYER_PLAYER_NAME_TOOLTIP"), InputBoxUi.InputBoxTypes.MbInput, null, null, result => ok = result, null, playerName);
        if (ok && !string.IsNullOrEmpty(uiManager.InputValue()))
        {
            networkManager.SetPlayerName(uiManager.InputValue());
        }
    }

    /// <summary>
    /// Asks, then deletes the user's folder with its saves.
    /// </summary>
    public Coroutine DoDeleteUser(UserData user)
    {
        return StartCoroutine(DeleteUserRoutine(user));
    }

    IEnumerator DeleteUserRoutine(UserData user)
    {
        if (user == null)
        {
            yield break;
        }
        UIManager uiManager = GetUIManager();
        bool ok = false;
        yield return uiManager.DoModalMessageBox(user.UserName, TextManager.GetLoc("DELETE_USER"), InputBoxUi.InputBoxTypes.MbOkcancel, null, null, result => ok = result);
        if (!ok)
        {
            yield break;
        }
        string folder = SaveGame.GetUserFolder(user.UserName);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
        if (SaveGame.CurrentUser == user)
        {
            SaveGame.CurrentUser = null;
        }
        uiManager.GetMainMenuUi().UserLoginUi.SelectUserPanel.RefreshData();
    }

    /// <summary>
    /// Covers the screen with the loading screen until the meshes streaming in around the point
    /// have loaded.
    /// </summary>
    public Coroutine DoShowLoadingScreenForMeshes(Vector3 position)
    {
        return StartCoroutine(ShowLoadingScreenForMeshesRoutine(position));
    }

    IEnumerator ShowLoadingScreenForMeshesRoutine(Vector3 position)
    {
        UIManager uiManager = GetUIManager();
        Debug.LogFormat("Waiting for meshes around {0}", position);
        uiManager.ShowLoadingScreen(true);
        yield return new WaitForEndOfFrame();
        if (DebugOptions.Get().m_SimulateMeshLoadWait)
        {
            yield return this.WaitForSeconds(2f, true);
        }
        yield return this.WaitUntilTrue(() => MeshRenderStream.ms_LoadingCount == 0);
        uiManager.ShowLoadingScreen(false);
    }

    /// <summary>
    /// Runs the researcher check here, as it must outlive any scene.
    /// </summary>
    public void StartPeriodicResearcherCheck(VIPManager vipManager)
    {
        StartCoroutine(vipManager.PeriodicResearcherCheck());
    }

    #endregion

    #region Engine messages

    void Awake()
    {
        if (ms_Ptr != null && ms_Ptr != this)
        {
            Debug.LogError("A second Manager was destroyed");
            Destroy(gameObject);
            return;
        }
        ms_Ptr = this;
        // The AI world queues its messages in this pool (DelayedMessage.Create needs it made first).
        DelayedMessage.CreatePool(64);
        string assemblyPath = typeof(Manager).Assembly.Location;
        m_BuildDate = string.IsNullOrEmpty(assemblyPath) ? DateTime.Now : File.GetLastWriteTime(assemblyPath);
        if (m_MapTitles == null)
        {
            m_MapTitles = new GameObject("MapTitles").transform;
            m_MapTitles.SetParent(transform, false);
        }
        SaveGame.OnReset += OnReset;
        // The level's relay beacons register with their manager, which follows the progression's districts.
        GetProgressionManager();
        RelayBeaconManager.Init();
        GetPluginManager();
        SrNetworkManager networkManager = GetNetworkManager();
        if (networkManager.m_PlayerManager != null)
        {
            networkManager.Initialize();
        }
    }

    /// <summary>
    /// The game's start, once every object has woken: reads the command line into the debug
    /// options, then counts as loading until the UI is up; GameSequence then runs splash, login,
    /// main menu and the game.
    /// </summary>
    void Start()
    {
        // The command line overrides the saved options (DebugOptions loaded them as it woke).
        DebugOptions.ReadCommandLine();
        m_DevModeEnabled = DebugOptions.Get().m_DebugEnabled;
        StartCoroutine(StartRoutine());
    }

    IEnumerator StartRoutine()
    {
        yield return null;
        yield return this.WaitUntilTrue(() => GetUIManager().GetMainMenuUi() != null);
        m_LoadingApplication = false;
    }

    void Update()
    {
        float frameTime = Mathf.Max(Time.unscaledDeltaTime, 0.0001f);
        ms_PerformanceIndex = Mathf.Lerp(ms_PerformanceIndex, Mathf.Clamp01(1f / (TargetFrameRate * frameTime)), 0.1f);

        // A load runs one of its phases a frame.
        if (m_GameInProgress && GetInputControl().IsLoading())
        {
            GetInputControl().LoadingUpdate();
        }
        if (!GameActive)
        {
            return;
        }
        if (!IsPaused())
        {
            m_GameTurn++;
        }
        UpdateAutoPause();
    }

    /// <summary>
    /// After the idle time a single player game opens the main menu, which pauses it.
    /// </summary>
    private void UpdateAutoPause()
    {
        if (m_AutoPauseTime < 0f || GetNetworkManager().IsMultiplayerActive())
        {
            return;
        }
        UIManager uiManager = GetUIManager();
        MainMenuUi mainMenu = uiManager.GetMainMenuUi();
        if (mainMenu != null && !mainMenu.gameObject.activeSelf && GetInputControl().IdleTime > m_AutoPauseTime)
        {
            uiManager.DoToggleMainMenu();
        }
    }

    void OnApplicationQuit()
    {
        ApplicationQuitting = true;
    }

    void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
        if (ms_Ptr == this)
        {
            ms_Ptr = null;
        }
    }

    private void OnReset(int pass, bool lastPass)
    {
        ms_IsResetting = !lastPass;
    }

    #endregion
}
