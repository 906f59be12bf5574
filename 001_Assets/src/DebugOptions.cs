/*
 * Holds the game's single options component: developer and cheat switches edited in the inspector,
 * plus the player's UserOptions, which are read from and written to an XML file in a folder under
 * the local application data directory. Awake resets the debug switches, sets the static instance
 * and loads the saved options, and Start then reapplies the quality-level overrides. Each played
 * Update compares every user option with the value it last applied and touches camera effects,
 * lights, audio, population and listeners only on a change. Update then also handles the developer
 * key shortcuts. Other code reaches the component through the static Get and GetUser, which are
 * only valid once Awake has run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using AdvancedInspector;
using Assets.Standard_Assets.Scripts.Utility_Scripts;

/// <summary>
/// Because of this attribute Update also runs in the editor, where it only copies the three logging
/// flags into the statics before returning.
/// </summary>
[ExecuteInEditMode]
[AdvancedInspector]
public class DebugOptions : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Raised by Update on the frame the user's big-head setting differs from the last value seen.
    /// This one is an instance event, unlike the three static events below.
    /// </summary>
    public delegate void BigHeadModeUpdated( bool bigHeadMode );
    public event BigHeadModeUpdated OnBigHeadModeUpdated = null;

    public delegate void BrightnessChanged( float brightness );
    /// <summary>
    /// Static, so listeners can subscribe without holding the instance; Update raises it with the
    /// new value only when m_Brightness changes.
    /// </summary>
    public static event BrightnessChanged OnBrightnessChanged = null;

    public delegate void OptionsSaved();
    /// <summary>
    /// Raised by SaveOptions after each Save call, whether or not the write succeeded, because Save
    /// catches and logs its own exceptions.
    /// </summary>
    public static event OptionsSaved OnOptionsSaved = null;
    
    public delegate void HideReportBugOptionUpdated( bool hide );
    /// <summary>
    /// Raised from Update when m_HideReportBugButtons differs from its shadow field; Awake sets the
    /// two apart, so it fires with true on the first played frame.
    /// </summary>
    public static event HideReportBugOptionUpdated OnHideReportBugOptionUpdate = null;

    // The keys set here are the default key mapping: Load falls back on them for options without keys.
    [InspectAttribute]
    public UserOptions m_UserOptions = new UserOptions
    {
        m_Keys = new List<KeyRemap>
        {
            new KeyRemap { m_ID = "ScrollUp", m_Key = KeyCode.W },
            new KeyRemap { m_ID = "ScrollDown", m_Key = KeyCode.S },
            new KeyRemap { m_ID = "ScrollLeft", m_Key = KeyCode.A },
            new KeyRemap { m_ID = "ScrollRight", m_Key = KeyCode.D },
            new KeyRemap { m_ID = "RotateCameraLeft", m_Key = KeyCode.Q },
            new KeyRemap { m_ID = "RotateCameraRight", m_Key = KeyCode.E },
            new KeyRemap { m_ID = "ResetCameraYaw", m_Key = KeyCode.R },
            new KeyRemap { m_ID = "ZoomIn", m_Key = KeyCode.PageUp },
            new KeyRemap { m_ID = "ZoomOut", m_Key = KeyCode.PageDown },
            new KeyRemap { m_ID = "AttackMove", m_Key = KeyCode.G },
            new KeyRemap { m_ID = "FollowSelected", m_Key = KeyCode.Space },
            new KeyRemap { m_ID = "Stop", m_Key = KeyCode.H },
            new KeyRemap { m_ID = "ToggleWeapons", m_Key = KeyCode.Tab },
            new KeyRemap { m_ID = "SelectAgentsOnScreen", m_Key = KeyCode.Z },
            new KeyRemap { m_ID = "SelectAllAgents", m_Key = KeyCode.C },
        }
    };
    /// <summary>
    /// One-shot trigger: Update clears the flag first and then removes the whole civilian group, so
    /// ticking it in the inspector acts once. m_RemoveEnemies works the same way for the corporate
    /// group.
    /// </summary>
    [InspectAttribute]
    public bool m_RemoveCivs;
    [InspectAttribute]
    public bool m_RemoveEnemies;
    /// <summary>
    /// The four render bubble flags are checked in the order zero, tiny, medium, large and the
    /// first one set wins; with tiny and large both set the radius becomes 20. With none set the
    /// radius is left alone.
    /// </summary>
    [InspectAttribute]
    public bool m_ZeroRenderBubble;
    [InspectAttribute]
    public bool m_TinyRenderBubble;
    [InspectAttribute]
    public bool m_MediumRenderBubble;
    [InspectAttribute]
    public bool m_LargeRenderBubble;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_SelectInHierarchy;
    /// <summary>
    /// Copied into ms_DebugEnabled in Awake and on every Update, edit mode included; it also gates
    /// ShowModifierDebugText and ShowAbilitiesDebugText.
    /// </summary>
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DebugEnabled;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DebugNavEnabled;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DebugNetEnabled;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DebugAIEntityToConsole;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DebugNetToConsole;
    /// <summary>
    /// Not shown in the inspector; shift+X in dev mode toggles it and sets both damage multipliers
    /// to match.
    /// </summary>
    public bool m_BabyModeOn;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_InfiniteEnergy;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_UnlockAllDoors;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_BackerOutfitsAvailable;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideUI;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideReportBugButtons;
    /// <summary>
    /// Shadow of m_HideReportBugButtons that Update compares against to detect a change between
    /// frames.
    /// </summary>
    private bool __HideReportBugButtons;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideSplashScreen;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideIntro;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_DEBUG_InfiniteAmmo;
    [InspectAttribute, GroupAttribute("Cheats")]
    public int m_CivCountOverride;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_DEBUG_GodMode;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_DEBUG_GodModeALL;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_DEBUG_FriendlyFire;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_FastRepairs;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_IgnoreDistanceToRelayBeacon;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_AlwaysSave;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_IgnoreCameraLimits;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_ShowAllQuestText;
    [InspectAttribute, GroupAttribute("Cheats")]
    public bool m_DEBUG_FastCooldowns;
    [InspectAttribute, GroupAttribute("Audio")]
    public bool m_NoAudio;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DisableSyncPos;
    [InspectAttribute, GroupAttribute("Debugging")]
    public string m_CommandLineArgs;
    [InspectAttribute, GroupAttribute("Logging")]
    public int m_DEBUG_DebugTextStartPriority;
    [InspectAttribute, GroupAttribute("Logging")]
    public DebugLineType m_DEBUG_DebugLinesStartPriority;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_ExecuteStylerUpdates;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool DEBUG_ShowModifierDebugText;
    [InspectAttribute, GroupAttribute("Multiplayer")]
    public bool m_MPNoPunchThroughConnect;
    [InspectAttribute, GroupAttribute("Multiplayer")]
    public bool m_MPNoDirectConnect;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool DEBUG_ShowAbilitiesDebugText;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_ShowNavPaths;
    [InspectAttribute, GroupAttribute("Logging")]
    public bool m_DEBUG_LogInventoryInfo;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideGraphNodes;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_HideNetworkNodes;
    [InspectAttribute, GroupAttribute("Spawning", 1.0f, 0.0f, 0.0f)]
    public bool m_NoEnemies;
    [InspectAttribute, GroupAttribute("Spawning")]
    public bool m_NoCivs;
    [InspectAttribute, GroupAttribute("Spawning")]
    public bool m_NoJobs;
    [InspectAttribute, GroupAttribute("Spawning")]
    public bool m_NoVIPs;
    [InspectAttribute, GroupAttribute("Spawning")]
    public bool m_NoCars;
    [InspectAttribute, GroupAttribute("Spawning")]
    public bool m_NoFogOfWarBubble;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_DebugGuardPoints;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_AgentsNoReturnFire;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_ShowCoverScores;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_ShowWeaponSpread;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_ShowWeaponRadius;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_LogWeaponInfo;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_ShowHealth;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_EnableRealtimeWeaponUpdate;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_ShowRelayBeaconConnections;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DisplayLocalisedText;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DebugBasicInteract;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_CanChangeEnemyWeapons;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_ForceTutorialFinished;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_RecordingWeaponDPS;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_FakeLeaderboardData;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_DEBUG_QuickDeath;
    /// <summary>
    /// When set, Start launches StartupLoad, which loads the legacy save slot a few frames later.
    /// </summary>
    [InspectAttribute, GroupAttribute("Gameplay")]
    public bool m_LoadOnStart;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_ShowXP;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_SimulateMeshLoadWait;
    [InspectAttribute, GroupAttribute("Hiding")]
    public bool m_ShowZipwireGizmos;
    /// <summary>
    /// Last values passed to SetInfiniteEnergy and SetHideUI; Update calls those only while the
    /// live flag differs from these.
    /// </summary>
    private bool m_DEBUG_InfiniteEnergyLastTurn;
    private bool m_DEBUG_HideUILastTurn;
    private bool m_SSAOSecondPassEnabledLastFrame;
    [InspectAttribute, GroupAttribute("Debugging")]
    public bool m_ShowCameraDebugInfo;
    [InspectAttribute, GroupAttribute("Hiding")]
    public List<Light> m_DisabledLights;

    /// <summary>
    /// Lights whose shadows Update removed when shadow casters were turned off, split by original
    /// type so turning them back on restores Hard or Soft as each light had before.
    /// </summary>
    private List<Light> m_LightsWithHardShadows = new List<Light>();
    private List<Light> m_LightsWithSoftShadows = new List<Light>();
    /// <summary>
    /// Glow renderers on CameraFacingYLocked objects that Update hid while light alpha effects are
    /// off, kept so they can be shown again.
    /// </summary>
    private List<MeshRenderer> m_DisabledLightGlows = new List<MeshRenderer>();
    #region Cheats

    [InspectAttribute]
	public bool m_AgentsMoveToShootWhenOutOfRange = true;
    [InspectAttribute]
	public bool m_AgentsMoveToCover = true;
    /// <summary>
    /// Set to 4 while baby mode is on and to 1 when it is off; ConfigureForRelease resets it to 1
    /// in Awake.
    /// </summary>
    [InspectAttribute, GroupAttribute("Cheats")]
    public float m_PlayerDishDamageMultiplier = 1.0f;
	/// <summary>
	/// Set to 0.25 while baby mode is on and to 1 when it is off; also reset to 1 in Awake.
	/// </summary>
	[InspectAttribute, GroupAttribute("Cheats")]
	public float m_PlayerTakeDamageMultiplier = 1.0f;
	/// <summary>
	/// Starts true, so the first played Update raises OnBigHeadModeUpdated only when the loaded
	/// setting is false.
	/// </summary>
	private bool __BigHeadMode = true;

	[InspectAttribute, GroupAttribute("Cheats")]
    public float m_DEBUG_ResearchMul = 1.0f;
	#endregion
	[InspectAttribute, GroupAttribute("Debugging")]
	public float m_GameSpeed = 1.0f;
	#region other
    [InspectAttribute,GroupAttribute("Logging",0.0f,0.5f,0.0f)]
    public DebugPage m_DEBUG_DebugTextStartPage = DebugPage.None;

	[InspectAttribute, GroupAttribute("Hiding")]
	public bool m_NoFaces = true;

    #endregion

    #region Multiplayer

    [InspectAttribute, GroupAttribute("Multiplayer")]
    public string m_MPServerAddress = string.Empty;

    [InspectAttribute, GroupAttribute("Multiplayer")]
    public string m_MPSteamLobbyId = string.Empty;

    [InspectAttribute, GroupAttribute("Multiplayer")]
    public string m_MPPlayerName = string.Empty;

    [InspectAttribute, GroupAttribute("Multiplayer")]
    public string m_MPUnityMatchId = string.Empty;

    #endregion Multiplayer

    [InspectAttribute, GroupAttribute("Debugging")]
	public bool m_UseManualYawMovementReduction = true;
	/// <summary>
	/// The LastFrame fields hold what Update last applied. The bools start true, so on the first
	/// played frame a setting is applied only when it is false; the ints and floats start at -1, so
	/// any stored value other than -1 is applied on the first frame.
	/// </summary>
	bool m_RainEnabledLastFrame = true;
	bool m_XrayEnabledLastFrame = true;
	bool m_SSREnabledLastFrame = true;
	bool m_HDRLastFrame = true;
	bool m_ShadowCastersEnabledLastFrame = true;
	bool m_LightAlphaEffectsLastFrame = true;
	int m_PopCountLastFrame = -1;
	bool m_DamageEnabledLastTurn = true;
    bool m_SSAOEnabledLastFrame = true;
    bool m_GlobalFogEnabledLastFrame = true;
    bool m_AntiAliasEnabledLastFrame = true;
    int m_AntiAliasModeLastFrame = -1;
    bool m_BloomAndDirtyLensEnabledLastFrame = true;
    bool m_AnamorphicFlareLastFrame = true;
    bool m_AmplifyColourEffectEnabledLastFrame = true;
    bool m_HDRToneMappingLastFrame = true;
    float m_SFXVolmueLastFrame = -1;
    float m_MusicVolmueLastFrame = -1;
    float m_BrightnessLastFrame = -1;
    #endregion

    public float m_CarBobSpeed = 3.0f;
    public float m_CarBobAmplitude = 0.05f;

    public float m_CarPitchSpeed = 3.2f;
    public float m_CarPitchAmplitude = 1.0f;

    public float m_CarYawSpeed = 3.4f;
    public float m_CarYawAmplitude = 1.0f;

    /// <summary>
    /// File name handed to Save and Load; both place it in the same folder under the local
    /// application data directory.
    /// </summary>
    public const string OptionsFileName = "options7.xml";
    /// <summary>
    /// Camera component toggled by the anti-alias option; its "mode" field receives m_AntiAliasMode
    /// by name.
    /// </summary>
    public const string AntialiasComponentName = "AntialiasingAsPostEffect";

    /// <summary>
    /// Lowest quality level: ConfigureQualitySettings turns light alpha effects off for it, and
    /// SetQualityCoroutine asks for a restart when moving onto or off it.
    /// </summary>
    public const int HalfResQualityLevel = 0;

    /// <summary>
    /// PlayerPrefs key holding the quality level chosen through DoSetQualityLevel.
    /// </summary>
    public const string GraphicsQualityKey = "UnityGraphicsQuality";

    #region Static

    /// <summary>
    /// Static mirrors of the three logging flags, refreshed from the instance fields in Awake and
    /// on every Update, so other code can test them without the instance.
    /// </summary>
    public static bool ms_DebugEnabled = true;
	public static bool ms_DebugNavEnabled = true;
	public static bool ms_DebugNetEnabled = true;
	/// <summary>
	/// The instance returned by Get; assigned in Awake before LoadOptions and again on every played
	/// Update.
	/// </summary>
	private static DebugOptions _ptr = null;
	/// <summary>
	/// Replaced by ReadCommandLine when the forced version argument is present.
	/// </summary>
	public static System.Version m_FakeVersion = Manager.VersionNone;
    public static bool ms_DebugEnabledParanoid = false;
    /// <summary>
    /// Deep copy of the key list the component held before Load first deserialized over it, which
    /// is the set assigned in the field initializer or inspector; Load and RestoreDefaultKeys copy
    /// from it.
    /// </summary>
    private static List<KeyRemap> m_DefaultKeys;

    #endregion


    /// <summary>
    /// True only when both the general debug flag and the modifier text flag are on; Get returns
    /// null before Awake, so calling it earlier throws.
    /// </summary>
    public static bool ShowModifierDebugText()
    {
        return Get().m_DebugEnabled && Get().DEBUG_ShowModifierDebugText;
    }

    /// <summary>
    /// m_Subtitles 0 forces subtitles off and 1 forces them on; any other value shows them unless
    /// the current language is English, so 2 with a French language gives true.
    /// </summary>
    public bool ShowSubtitles
    {
        get
        {
            switch (GetUser().m_Subtitles)
            {
                case 0:
                    return false;
                case 1:
                    return true;
            }
            return !(TextManager.Get().CurrentLanguage == TextManager.Language.EN);
        }
    }

    public static bool ShowAbilitiesDebugText()
    {
        return Get().m_DebugEnabled && Get().DEBUG_ShowAbilitiesDebugText;
    }
    public static DebugOptions Get()
	{
		return _ptr;
	}

    /// <summary>
    /// Dereferences the instance directly, so it throws a NullReferenceException if called before
    /// Awake.
    /// </summary>
    public static UserOptions GetUser()
    {
        return _ptr.m_UserOptions;
    }

    /// <summary>
    /// Time scaler registered with scale 1 in Awake; SetGameSpeed writes the debug game speed into
    /// it.
    /// </summary>
    protected static TimeManager.TimeScaler m_DebugTimeScaler;

    /// <summary>
    /// Calls EnableAllLights first so lights from an earlier call are restored and the list
    /// emptied, then records and turns off every light that is enabled now. Two calls in a row
    /// therefore leave the same lights off, with the list holding all of them.
    /// </summary>
    public void DisableAllLights()
	{
		if(m_DisabledLights == null)
		{
			m_DisabledLights = new List<Light>();
		}
		EnableAllLights();
		Light[] lights = GameObject.FindObjectsOfType<Light>();

		foreach(Light light in lights)
		{
			if(light.enabled)
			{
				m_DisabledLights.Add(light);
				light.enabled = false;	
			}
		}
		Debug.LogError(" Disabled lights " + m_DisabledLights.Count);
	}
	
	/// <summary>
	/// Turns each recorded light back on unless it has been destroyed, logs how many were restored
	/// and empties the list; does nothing while the list is null.
	/// </summary>
	public void EnableAllLights()
	{
		if(m_DisabledLights != null)
		{
			int count = 0;
			foreach(Light light in m_DisabledLights)
			{
				if(light != null)
				{
					light.enabled = true;
					count ++;	
				}
			}
			Debug.LogError(" Enabled lights " + count);
			m_DisabledLights.Clear();
		}
	}

    #region MonoBehaviour

	void Awake()
	{
		// Registers the debug time scaler before anything can call SetGameSpeed.
		m_DebugTimeScaler = TimeManager.AddTimeScaler(1.0f);
		// Resets the debug and cheat flags before the lines below copy them into the statics and
		// debug pages.
		ConfigureForRelease();
        // Load reaches the component through Get, so the instance must be set before LoadOptions
        // runs.
        _ptr = this;
        // The saved options before anything reads them (the text manager wakes next and takes the
        // saved language).
        LoadOptions();
        // Overrides applied after loading: screen-space reflections off, VSync taken from the
        // current quality settings rather than the file, and the FPS display off.
        m_UserOptions.m_SSREnabled = false;
        if (QualitySettings.vSyncCount == 0)
        {
            m_UserOptions.m_VSyncEnabled = false;
        }
        else
        {
            m_UserOptions.m_VSyncEnabled = true;
        }
        m_UserOptions.m_ShowFPS = false;
		
        // Setting the shadow and the flag apart makes the first played Update raise
        // OnHideReportBugOptionUpdate with true.
        __HideReportBugButtons = false;
        m_HideReportBugButtons = true;
        ms_DebugEnabled = m_DebugEnabled;
        ms_DebugNetEnabled = m_DebugNetEnabled;
        ms_DebugNavEnabled = m_DebugNavEnabled;

		// Seeds the debug text page and priorities and the debug line level from the inspector
		// values.
		DEBUG_text.ms_CurrentPageIndex = (int)m_DEBUG_DebugTextStartPage;
		DEBUG_text.ms_DebugTextPriority = m_DEBUG_DebugTextStartPriority;
		VelleZo.ms_DebugLevel = (int)m_DEBUG_DebugLinesStartPriority;
	}

	/// <summary>
	/// Logs each command line argument, then forces the debug and cheat switches off whatever
	/// values the scene saved, so only arguments and later code turn them back on. The "noenemies"
	/// test matches a whole argument exactly.
	/// </summary>
	private void ConfigureForRelease()
	{
		string[] args = Environment.GetCommandLineArgs();

		foreach(string arg in args)
		{
			Debug.Log("command line args " + arg);
		}
		m_CommandLineArgs = string.Empty;
		
		m_InfiniteEnergy = false;
		m_UnlockAllDoors = false;
		m_DebugEnabled = false;
		m_DEBUG_DebugTextStartPage = DebugPage.None;
		m_DebugNavEnabled = false;
		m_DebugNetEnabled = false;
		m_NoAudio = false;
		m_NoCivs = false;
		m_HideIntro = false;
		m_NoVIPs = false;
		m_NoCars = false;
		m_NoEnemies = false;
		m_FastRepairs = false;

		if (args.Contains("noenemies"))
	    {
			m_NoEnemies = true;
	    }
		m_UserOptions.m_XrayEnabled = true;
        m_UserOptions.m_ScrollWithMouseAtEdge = true;
		m_HideSplashScreen = false;
        m_CanChangeEnemyWeapons = false;
        m_ForceTutorialFinished = false;
        m_AlwaysSave = false;
        m_IgnoreCameraLimits = false;
        m_BabyModeOn = false;

        m_PlayerDishDamageMultiplier = 1.0f;
		m_PlayerTakeDamageMultiplier = 1.0f;
		m_DEBUG_ResearchMul = 1.0f;
		m_BackerOutfitsAvailable = false;
        m_FakeLeaderboardData = false;
        m_SimulateMeshLoadWait = false;

	    m_MPServerAddress = string.Empty;
	    m_MPSteamLobbyId = string.Empty;
	    m_MPPlayerName = string.Empty;
	    // Quality level 0 turns light alpha effects off and gives pop count 0, level 1 gives 1,
	    // levels 2 and 3 give 2, and every one of these levels turns reflections off. Awake calls
	    // LoadOptions after this method, and a successful load replaces m_UserOptions as a whole,
	    // so these writes last only when no file could be read.
	    if (QualitySettings.GetQualityLevel() == 0)
	    {
	        m_UserOptions.m_SSREnabled = false;
	        m_UserOptions.m_LightAlphaEffects = false;
	        m_UserOptions.m_PopCount = 0;
	        Debug.Log(" Quality 0: Disable Light Effects");
	    }
        if (QualitySettings.GetQualityLevel() == 1)
        {
            m_UserOptions.m_SSREnabled = false;
            m_UserOptions.m_PopCount = 1;
            Debug.Log(" Quality 1: Disable SSRR");
        }
        if (QualitySettings.GetQualityLevel() == 2)
        {
            m_UserOptions.m_SSREnabled = false;
            m_UserOptions.m_PopCount = 2;
            Debug.Log(" Quality 2: Disable SSRR");
        }
        if (QualitySettings.GetQualityLevel() == 3)
        {
            m_UserOptions.m_SSREnabled = false;
            m_UserOptions.m_PopCount = 2;
            Debug.Log(" Quality 3: Enable SSRR");
        }
        m_MPNoPunchThroughConnect = false;
        m_MPNoDirectConnect = false;
    }

	/// <summary>
	/// Reapplies the quality-level overrides after Awake's load, so the current level takes
	/// precedence over the saved pop count and light alpha setting.
	/// </summary>
	void Start()
	{
		ConfigureQualitySettings();
		
		if(m_LoadOnStart == true)
		{
			StartCoroutine(StartupLoad());
		}
	}

	/// <summary>
	/// Waits for three end-of-frame points, then loads the legacy save slot through the input
	/// control; a missing slot only logs an error.
	/// </summary>
	private IEnumerator StartupLoad()
	{
		Debug.Log("StartupLoad 1");
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		Debug.Log("StartupLoad 2");

		SaveGame saveGame = SaveGame.Load(SaveGame.LegacySlot);
		if (saveGame == null)
		{
			Debug.LogError("No legacy slot found to load");
		}
		else
		{
			Manager.GetInputControl().LoadGame(saveGame);
			Debug.Log("StartupLoad 3");
		}
	}

	/// <summary>
	/// Enables or disables the component of type T on the main camera; does nothing when the camera
	/// has no such component.
	/// </summary>
	private void SetEnabledOnCamera<T>(bool _flag) where T :MonoBehaviour
	{		
		T override_map = Manager.GetCamera().GetComponent<T>();
		
		if (override_map != null)
		{
            override_map.enabled = _flag;
		}
	}

    /// <summary>
    /// Same as above, but the component is looked up by type name; a missing component, or one that
    /// is not a MonoBehaviour, becomes null and is ignored.
    /// </summary>
    private void SetEnabledOnCamera(string componentName, bool _flag)
    {
        var component = Manager.GetCamera().GetComponent(componentName) as MonoBehaviour;

        if (component != null)
        {
            component.enabled = _flag;
        }
    }

    /// <summary>
    /// Hands the field name and value to the component's SetFieldValue extension; skipped when the
    /// named component is missing or destroyed, since a Unity object converts to false in that
    /// case.
    /// </summary>
    private void SetFieldOnCamera(string componentName, string fieldName, object fieldValue)
    {
        var component = Manager.GetCamera().GetComponent(componentName);
        
        if (component)
        {
            component.SetFieldValue(fieldName, fieldValue);
        }
    }

    void Update()
    {
        // Copied before the play-mode check so inspector changes reach the statics in edit mode
        // too.
        ms_DebugEnabled = m_DebugEnabled;
        ms_DebugNavEnabled = m_DebugNavEnabled;
        ms_DebugNetEnabled = m_DebugNetEnabled;

        // Everything below uses scene objects and managers, so it only runs in play mode.
        if (!Application.isPlaying)
        {
            return;
        }

        // The screen log on the debug text: the frame rate, the debug pages and the timed lines.
        VelleZo.Update();

        DoDevModeKeyCommands();

        // Keeps QualitySettings.vSyncCount in step with the option: turning it on sets a count of
        // 1, turning it off sets 0, and each change forces a lighting update. After the first
        // block turns VSync on, the second sees a count above zero with the option on and does
        // nothing.
        if(QualitySettings.vSyncCount == 0)
		{
            if (m_UserOptions.m_VSyncEnabled)
			{
				QualitySettings.vSyncCount = 1;
				Manager.GetLightingManager().ForceUpdate();
            }
		}
		if(QualitySettings.vSyncCount > 0)
		{
			if (!m_UserOptions.m_VSyncEnabled)
			{
				Manager.GetLightingManager().ForceUpdate();
				QualitySettings.vSyncCount = 0;
			}
		}
	    
		if(__BigHeadMode != m_UserOptions.m_BigHeadMode)
		{
			__BigHeadMode = m_UserOptions.m_BigHeadMode;
			if(OnBigHeadModeUpdated != null)
			{
				OnBigHeadModeUpdated(__BigHeadMode);
			}
		}

	    // The music volume is pushed to the audio manager only when it differs from the last
	    // pushed value.
	    if (m_MusicVolmueLastFrame != m_UserOptions.m_MusicVolumeNew)
	    {
            AudioManager.Get().SetMusicVolume(m_UserOptions.m_MusicVolumeNew);
            m_MusicVolmueLastFrame = m_UserOptions.m_MusicVolumeNew;
	    }

	    // The SFX volume also drives the dialogue volume.
	    if (m_SFXVolmueLastFrame != m_UserOptions.m_SfxVolumeNew)
	    {
	        AudioManager.Get().SetSFXVolume(m_UserOptions.m_SfxVolumeNew);
            AudioManager.Get().SetDialogueVolume(m_UserOptions.m_SfxVolumeNew);
            m_SFXVolmueLastFrame = m_UserOptions.m_SfxVolumeNew;
	    }
        if (m_BrightnessLastFrame != m_UserOptions.m_Brightness)
        {
            m_BrightnessLastFrame = m_UserOptions.m_Brightness;
            if (OnBrightnessChanged != null)
            {
                OnBrightnessChanged(m_UserOptions.m_Brightness);
            }
        }
        
        // From here, each block pairs an option with the value last applied and touches the camera
        // only when they differ, so the component lookups run once per change rather than every
        // frame.
        if (m_SSAOEnabledLastFrame != m_UserOptions.m_SSAOEnabled)
        {
            m_SSAOEnabledLastFrame = m_UserOptions.m_SSAOEnabled;
            SetEnabledOnCamera<SSAOEffect>(m_UserOptions.m_SSAOEnabled);
        }

        if (m_SSAOSecondPassEnabledLastFrame != m_UserOptions.m_SSAOSecondPassEnabled)
        {
            m_SSAOSecondPassEnabledLastFrame = m_UserOptions.m_SSAOSecondPassEnabled;
        }

        if (m_GlobalFogEnabledLastFrame != m_UserOptions.m_GlobalFog)
        {
            m_GlobalFogEnabledLastFrame = m_UserOptions.m_GlobalFog;
            // Fog uses two camera components, switched on and off together.
            SetEnabledOnCamera("GlobalFog5Lives",            m_UserOptions.m_GlobalFog);
            SetEnabledOnCamera("GlobalFog5LivesLateBlit",    m_UserOptions.m_GlobalFog);
        }

        if (m_AntiAliasEnabledLastFrame != m_UserOptions.m_AntiAlias)
        {
            m_AntiAliasEnabledLastFrame = m_UserOptions.m_AntiAlias;
            SetEnabledOnCamera(AntialiasComponentName, m_UserOptions.m_AntiAlias);
        }

        if (m_AntiAliasModeLastFrame != m_UserOptions.m_AntiAliasMode)
        {
            m_AntiAliasModeLastFrame = m_UserOptions.m_AntiAliasMode;
            SetFieldOnCamera(AntialiasComponentName, "mode", m_UserOptions.m_AntiAliasMode);
        }

        if (m_BloomAndDirtyLensEnabledLastFrame != m_UserOptions.m_BloomAndDirtyLens)
        {
            m_BloomAndDirtyLensEnabledLastFrame = m_UserOptions.m_BloomAndDirtyLens;
            SetEnabledOnCamera<SENaturalBloomAndDirtyLens>(m_UserOptions.m_BloomAndDirtyLens);
        }

        if (m_AnamorphicFlareLastFrame != m_UserOptions.m_AnamorphicFlare)
        {
            m_AnamorphicFlareLastFrame = m_UserOptions.m_AnamorphicFlare;
            // "Bloom" is the same component the HDR block further down switches; since that block
            // runs later in the frame, when HDR and flare change together the HDR choice is what
            // remains.
            SetEnabledOnCamera("Bloom",                      m_UserOptions.m_AnamorphicFlare);
        }
        if (m_AmplifyColourEffectEnabledLastFrame != m_UserOptions.m_AmplifyColourEffect)
        {
            m_AmplifyColourEffectEnabledLastFrame = m_UserOptions.m_AmplifyColourEffect;
            SetEnabledOnCamera<AmplifyColorEffect>(m_UserOptions.m_AmplifyColourEffect);          
        }

        if (m_HDRToneMappingLastFrame != m_UserOptions.m_HDRToneMapping)
        {
            m_HDRToneMappingLastFrame = m_UserOptions.m_HDRToneMapping;
            SetEnabledOnCamera("ToneMapping", m_UserOptions.m_HDRToneMapping);
        }

        // The population count sets the civilian spawn target: 0 gives 10, 1 gives 20, 2 gives 30
        // and 3 gives 50. Any other value leaves the target as it was but is still recorded as
        // applied.
        if (m_UserOptions.m_PopCount != m_PopCountLastFrame)
		{
			Debug.Log(" pop count " + m_UserOptions.m_PopCount);
			switch(m_UserOptions.m_PopCount)
			{
				case 0:
					AIWorld.Get().m_civsToSpawnCount = 10;
					break;
				case 1:
					AIWorld.Get().m_civsToSpawnCount = 20;
					break;
				case 2:
					AIWorld.Get().m_civsToSpawnCount = 30;
					break;
				case 3:
					AIWorld.Get().m_civsToSpawnCount = 50;
					break;
				default:
					break;
			}
			Debug.Log(" m_civsToSpawnCount " + AIWorld.Get().m_civsToSpawnCount);

			m_PopCountLastFrame = m_UserOptions.m_PopCount;
		}

        // HDR also swaps the bloom: with HDR on the natural bloom and dirty lens is enabled and
        // "Bloom" disabled, and with HDR off the reverse. This runs after the bloom and flare
        // blocks, so it decides their state on a frame where they change together, and HDR
        // reflections on the CandelaSSRR component follow the same setting.
        if (m_UserOptions.m_HDR != m_HDRLastFrame)
        {
            Manager.GetCamera().GetComponent<Camera>().hdr = m_UserOptions.m_HDR;
            SetEnabledOnCamera("Bloom", !m_UserOptions.m_HDR);
            SetEnabledOnCamera<SENaturalBloomAndDirtyLens>(m_UserOptions.m_HDR);
            
            m_HDRLastFrame = m_UserOptions.m_HDR;
            Manager.GetCamera().GetComponent<CandelaSSRR>().HDRreflections = m_UserOptions.m_HDR;
        }

		// Written every frame while one of the flags is set, so any other change to the radius is
		// overwritten on the next frame.
		if(m_ZeroRenderBubble)
		{
            RenderBubble.Get().radius = 0.0f;
        }
		else if(m_TinyRenderBubble)
		{
            RenderBubble.Get().radius = 20.0f;
        }
		else if(m_MediumRenderBubble)
		{
            RenderBubble.Get().radius = 40.0f;
        }
		else if(m_LargeRenderBubble)
		{
            RenderBubble.Get().radius = 60.0f;
        }
		

		// The damage option sets the global shader maximum LOD to 3000 when on and 1001 when off.
		if (m_UserOptions.m_DamageEnabled != m_DamageEnabledLastTurn)
		{
			if (m_UserOptions.m_DamageEnabled)
			{
				Shader.globalMaximumLOD = 3000;
			}
			else
			{
				Shader.globalMaximumLOD = 1001;
			}
		}

		// Switches the GameObject of every particle system under the camera; the true argument
		// includes inactive ones, so systems hidden earlier are found again when rain is turned
		// back on.
		if (m_UserOptions.m_RainEnabled != m_RainEnabledLastFrame)
		{
			sCamera c = Manager.GetCamera();
			
			ParticleSystem[] particleSystems = c.transform.GetComponentsInChildren<ParticleSystem>(true);
			
			foreach (ParticleSystem ps in particleSystems)
			{
				ps.gameObject.SetActive(m_UserOptions.m_RainEnabled);
			}
			m_RainEnabledLastFrame = m_UserOptions.m_RainEnabled;
		}

		// Turning light alpha effects off hides each enabled glow renderer on CameraFacingYLocked
		// objects and remembers it. Turning them on shows only the remembered renderers that still
		// exist and then empties the list.
		if (m_UserOptions.m_LightAlphaEffects != m_LightAlphaEffectsLastFrame)
		{
			{
				CameraFacingYLocked[] CFYLs = GameObject.FindObjectsOfType<CameraFacingYLocked>();
				if (!m_UserOptions.m_LightAlphaEffects)
				{
					foreach (CameraFacingYLocked cFYL in CFYLs)
					{
						MeshRenderer rend = cFYL.GetComponent<MeshRenderer>();
						if (rend != null && rend.enabled)
						{
							rend.enabled = false;
							m_DisabledLightGlows.Add(rend);
						}
					}
				}
				else
				{
					foreach (MeshRenderer rend in m_DisabledLightGlows)
					{
						if (rend != null)
						{
							rend.enabled = true;
						}
					}
					m_DisabledLightGlows.Clear();
				}
			}
			m_LightAlphaEffectsLastFrame = m_UserOptions.m_LightAlphaEffects;
		}

		// The while loop ends only because Erase or the despawn removes the first entry from the
		// group's linked list; the AIEntity is erased first when the object has one.
		if(m_RemoveCivs)
		{
			m_RemoveCivs = false;
			var civs = AIWorld.Get().GetGroup(GroupID.Civs);
			if(civs != null)
			{
				while(civs.Count > 0)
				{
					if(civs.First.Value.GetComponent<AIEntity>() != null)
					{
						civs.First.Value.GetComponent<AIEntity>().Erase();
					}
					TrashMan.despawn(civs.First.Value.gameObject);
				}
			}
		}
		if(m_RemoveEnemies)
		{
			m_RemoveEnemies = false;
			var enemies = AIWorld.Get().GetGroup(GroupID.Corporate);
			if(enemies != null)
			{
				while(enemies.Count > 0)
				{
					if(enemies.First.Value.GetComponent<AIEntity>() != null)
					{
						enemies.First.Value.GetComponent<AIEntity>().Erase();
					}
					TrashMan.despawn(enemies.First.Value.gameObject);
				}
			}
		}
		// Turning shadow casters off records each light with Hard or Soft shadows in the matching
		// list and sets it to None. Lights that already had no shadows are not recorded, so
		// turning casters back on leaves them as they were.
		if (m_UserOptions.m_ShadowCastersEnabled != m_ShadowCastersEnabledLastFrame)
		{
            Light[] lights = GameObject.FindObjectsOfType<Light>();
            if (!m_UserOptions.m_ShadowCastersEnabled)
            {
                foreach (Light l in lights)
                {
                    if (l.shadows == LightShadows.Hard)
                    {
                        Debug.LogError("disable Hard Shadow from light from " + l.transform.fullname());
                        m_LightsWithHardShadows.Add(l);
                        l.shadows = LightShadows.None;
                    }
                    else if(l.shadows == LightShadows.Soft)
                    {
                        m_LightsWithSoftShadows.Add(l);
                        Debug.LogError("disable Soft Shadow from light from " + l.transform.fullname());
                        l.shadows = LightShadows.None;
                    }
                }
            }
		    else
            {
                foreach (Light l in m_LightsWithHardShadows)
                {
                    if (l != null)
                    {
                        l.shadows = LightShadows.Hard;
                    }
                }
                m_LightsWithHardShadows.Clear();

                foreach (Light l in m_LightsWithSoftShadows)
                {
                    if (l != null)
                    {
                        l.shadows = LightShadows.Soft;
                    }
                }
                m_LightsWithSoftShadows.Clear();
            }
            m_ShadowCastersEnabledLastFrame = m_UserOptions.m_ShadowCastersEnabled;
        }

        // The X-ray option drives three things together: the FX_XrayCombined component on the
        // camera, every child camera whose object is named exactly "Xray", and the FX_Xray
        // component.
        if (m_UserOptions.m_XrayEnabled != m_XrayEnabledLastFrame)
        {
            Camera[] components = Manager.GetCamera().GetComponentsInChildren<Camera>(true);
            FX_XrayCombined xray = Manager.GetCamera().GetComponent<FX_XrayCombined>();
            xray.enabled = m_UserOptions.m_XrayEnabled;
            foreach (Camera c in components)
            {
                if (c.transform.name == "Xray")
                {
                    c.enabled = m_UserOptions.m_XrayEnabled;
                }
            }
            SetEnabledOnCamera<FX_Xray>(m_UserOptions.m_XrayEnabled);

            m_XrayEnabledLastFrame = m_UserOptions.m_XrayEnabled;
        }
        if (m_UserOptions.m_SSREnabled != m_SSREnabledLastFrame)
		{
			CandelaSSRR ssr = Manager.GetCamera().GetComponent<CandelaSSRR>();
			if (ssr != null)
			{
				ssr.enabled = false;
			}
			m_SSREnabledLastFrame = m_UserOptions.m_SSREnabled;
		}

		ms_DebugEnabled = m_DebugEnabled;

	    if (__HideReportBugButtons != m_HideReportBugButtons)
	    {
	        __HideReportBugButtons = m_HideReportBugButtons;
	        if (OnHideReportBugOptionUpdate != null)
	        {
	            OnHideReportBugOptionUpdate(__HideReportBugButtons);
	        }
	    }


		// Set again on each played frame, so Get returns this component even if the static was
		// cleared since Awake, as static fields are when scripts are reloaded in the editor.
		_ptr = this;

		// Update reaches these checks in the same frame in which a dev key toggled the flag.
		if(m_DEBUG_InfiniteEnergyLastTurn != m_InfiniteEnergy)
		{
			SetInfiniteEnergy(m_InfiniteEnergy);
		}

		if(m_DEBUG_HideUILastTurn != m_HideUI)
		{
			SetHideUI(m_HideUI);
		}
	}

    #endregion Monobehaviour

	/// <summary>
	/// Quality level 0 turns light alpha effects off and sets pop count 0, levels 1 and 2 set pop
	/// count 1 and 2, and every level from 3 up sets 2; all branches turn reflections off. Called
	/// from Start and from SetQualityLevel.
	/// </summary>
	private void ConfigureQualitySettings()
	{
		switch (QualitySettings.GetQualityLevel())
		{
            case DebugOptions.HalfResQualityLevel:
                this.m_UserOptions.m_SSREnabled = false;
                this.m_UserOptions.m_LightAlphaEffects = false;
                this.m_UserOptions.m_PopCount = 0;
                Debug.Log(" Quality change 0: Disable Light Effects");
                break;
            case 1:
                this.m_UserOptions.m_SSREnabled = false;
                this.m_UserOptions.m_PopCount = 1;
                Debug.Log(" Quality change 1: Disable SSRR");
                break;
            case 2:
                this.m_UserOptions.m_SSREnabled = false;
                this.m_UserOptions.m_PopCount = 2;
                Debug.Log(" Quality change 2: Disable SSRR");
                break;
            default:
                this.m_UserOptions.m_SSREnabled = false;
                this.m_UserOptions.m_PopCount = 2;
                Debug.Log(" Quality change 3: Enable SSRR");
                break;
		}
	}

	/// <summary>
	/// Applies one speed to the debug time scaler, the pitch of the four audio channels and the
	/// physics step. A speed of 0.5 makes the fixed step 1/120 s, and 2 makes it 1/30 s.
	/// </summary>
	public void SetGameSpeed(float newSpeed)
	{
		m_GameSpeed = newSpeed;
		m_DebugTimeScaler.TimeScale = m_GameSpeed;
		AudioManager.Get().m_AudioMusic.UserPitch   = m_GameSpeed;
		AudioManager.Get().m_AudioSFX.UserPitch     = m_GameSpeed;
		AudioManager.Get().m_AudioIntroMusic.UserPitch= m_GameSpeed;
		AudioManager.Get().m_AudioSFXDialogue.UserPitch = m_GameSpeed;
		Time.fixedDeltaTime = 1.0f / 60.0f * m_GameSpeed;
	}

	void DoDevModeKeyCommands()
	{
        // Returns while the chat box is open, so typed text cannot trigger shortcuts; everything
        // else needs dev mode.
        if (SRChat.IsChatting) return;
		if (Manager.m_DevModeEnabled)
		{
			bool shiftDown = InputControl.ShiftIsDown();
			bool ctrlDown = InputControl.CtrlIsDown();
			bool altDown = InputControl.AltIsDown();

			////// TIME SCALE ///////
			float oldSpeed = m_GameSpeed;
			float newSpeed = m_GameSpeed;
			// Keypad 0 toggles between paused and normal speed; keypads 1 to 8 pick 0.1 to 0.8 and
			// keypad 9 picks 1.
			if (Input.GetKeyDown(KeyCode.Keypad0))
			{
				if (m_GameSpeed == 0)
					newSpeed = 1;
				else
					newSpeed = 0;
			}
			if (Input.GetKeyDown(KeyCode.Keypad1)) newSpeed = .1f;
			if (Input.GetKeyDown(KeyCode.Keypad2)) newSpeed = .2f;
			if (Input.GetKeyDown(KeyCode.Keypad3)) newSpeed = .3f;
			if (Input.GetKeyDown(KeyCode.Keypad4)) newSpeed = .4f;
			if (Input.GetKeyDown(KeyCode.Keypad5)) newSpeed = .5f;
			if (Input.GetKeyDown(KeyCode.Keypad6)) newSpeed = .6f;
			if (Input.GetKeyDown(KeyCode.Keypad7)) newSpeed = .7f;
			if (Input.GetKeyDown(KeyCode.Keypad8)) newSpeed = .8f;
			if (Input.GetKeyDown(KeyCode.Keypad9)) newSpeed = 1f;
			// The ctrl multiplier applies only when the chosen speed differs from the current one.
			// At 0.5, ctrl+Keypad5 does nothing, while ctrl+Keypad4 sets 4; from a paused game
			// ctrl+Keypad0 sets 10.
			if (oldSpeed != newSpeed)
			{
				if (ctrlDown)
				{	
					newSpeed = newSpeed * 10;
				}
				SetGameSpeed(newSpeed);
			}
			if(shiftDown)
			{
                // ctrl+shift+Q toggles showing all quest text.
                if (ctrlDown && Input.GetKeyDown(KeyCode.Q))
                {
		            m_ShowAllQuestText = !m_ShowAllQuestText;
		        }
            }
            // shift+F shows a long test subtitle for 3 seconds.
            if(Input.GetKeyDown(KeyCode.F))
			{
				if(shiftDown)
				{
                    Manager.GetUIManager().ShowSubtitle("Here is my test subtitle, Here is my test subtitle Here is my test subtitle Here is my test subtitle Here is my test subtitle Here is my test subtitle Here is my test subtitle Here is my test subtitle Here is my test subtitleHere is my test subtitle Here is my test subtitleHere is my test subtitle Here is my test subtitle", 3f);

                }
            }
			// shift+X toggles baby mode and sets the damage multipliers to 4 and 0.25 when on, or
			// both to 1 when off.
			if (Input.GetKeyDown(KeyCode.X))
			{
			    if (shiftDown)
			    {
                    m_BabyModeOn = !m_BabyModeOn;
                    Manager.GetUIManager().GetEventPopUpUi().AddActionMessage("Baby mode " + (!m_BabyModeOn ? "disabled" : "enabled"), null, 50, false, null);
                    m_PlayerDishDamageMultiplier = !m_BabyModeOn ? 1f : 4f;
                    m_PlayerTakeDamageMultiplier = !m_BabyModeOn ? 1f : 0.25f;
                }
            }
			// shift+G toggles god mode and shows a popup with the new state.
			if (Input.GetKeyDown(KeyCode.G))
			{
				if(shiftDown)
				{
					m_DEBUG_GodMode = !m_DEBUG_GodMode;
					Manager.GetUIManager().GetEventPopUpUi().AddMessage("Godmode " + (!m_DEBUG_GodMode ? "disabled" : "enabled"), null, null, 50, false);
				}
			}
			// shift+E toggles infinite energy; Update's check further down in the same frame then
			// records it through SetInfiniteEnergy.
			if (Input.GetKeyDown(KeyCode.E))
			{
				if(shiftDown)
				{
					m_InfiniteEnergy = !m_InfiniteEnergy;
					Manager.GetUIManager().GetEventPopUpUi().AddMessage("Infinite Energy " + (!m_InfiniteEnergy ? "disabled" : "enabled"), null, null, 50, false);
				}
			}

			// shift+B unlocks all blueprints and shift+P all prototypes; holding alt as well
			// passes false instead of true.
			if (Input.GetKeyDown(KeyCode.B))
			{
				if(shiftDown)
				{
					Manager.GetItemManager().UnlockAllBlueprints(!altDown);
				}
			}
			if (Input.GetKeyDown(KeyCode.P))
			{
				if(shiftDown)
				{
					Manager.GetItemManager().UnlockAllPrototypes(!altDown);
				}
			}

			// shift+H uses the first hijack ability entry: the target is the last AgentAI among
			// the controllable entities, and each selected non-player entity is hijacked to it and
			// given every hijack ability it can take. Nothing happens when the ability manager has
			// no hijack entries.
			if (Input.GetKeyDown(KeyCode.H))
			{
				if(shiftDown)
				{
					if (Manager.GetAbilityManager().m_AbilityHijack.Count > 0)
					{
						AbilityHijack.AbilityData hijackData = Manager.GetAbilityManager().m_AbilityHijack[0];

						List<AIEntity> controllableEnts = Manager.GetInputControl().GetControllableEntities(true);	
						AIEntity target = null;
						foreach(AIEntity ent in controllableEnts)
						{
							if(ent is AgentAI)
							{
								target = ent;
							}
						}
						List<AIEntity> nonPlayerSelected = Manager.GetInputControl().GetNonPlayerSelectedEntities();
						foreach(AIEntity ent in nonPlayerSelected)
						{
							ent.Hijack(target, false);
							foreach(int abilityId in hijackData.m_HijackedAbilityIDs)
							{
								if(ent.GetAbilities().CanAddAbility(abilityId))
								{
									ent.GetAbilities().AddAbility(abilityId, null);
								}
							}
						}
					}
				}
			}

			// shift+W lowers the wanted total of every agent by one, and ctrl+shift+W raises it by
			// one.
			if (Input.GetKeyDown(KeyCode.W))
			{
				
				if (shiftDown)
				{
					List<AgentAI> agents = AgentAI.GetAgents();

					foreach(AgentAI agent in agents)
					{
						if (ctrlDown)
						{
							agent.WantedTotal = agent.WantedTotal + 1;
						}
						else
						{
							agent.WantedTotal = agent.WantedTotal - 1;
						}
					}
					
				}
			}

            // ctrl+alt+N ends the game through GameOver(true, true).
            if (Input.GetKeyDown(KeyCode.N))
            {
                if (ctrlDown)
				{
	                if (altDown)
	                {
						Manager.ptr.GameOver(true, true);
	                }
				}
            }

			// ctrl+alt+M shows the mission debrief and ctrl+M alone cycles the music state. The
			// shift+M funds block further down is separate, so ctrl+shift+M both cycles music and
			// adds funds.
			if(Input.GetKeyDown(KeyCode.M) && ctrlDown == true && altDown == true)
			{
				Manager.GetUIManager().ShowMissionDebrief(true);
			}
			else if (Input.GetKeyDown(KeyCode.M))
			{
				if (ctrlDown)
				{
					Manager.GetAudioManager().DebugCycleMusicState();
				}
			}

			// ctrl+J shows a test banner for 1.5 seconds.
			if(Input.GetKeyDown(KeyCode.J))
			{
				if (ctrlDown)
				{
                    Manager.GetUIManager().ShowBannerMessage(string.Format("Heading 1 ({0:0.0} seconds)", 1.5), "Heading Top", "Heading Bottom", 1.5f);
				}
			}
            // shift+R adds one researcher, and ctrl+shift+R removes one.
            if (Input.GetKeyDown(KeyCode.R))
			{
				if (shiftDown)
				{
					if (ctrlDown)
					{
                        ProgressionManager.Get().RemoveResearcher();
					}
					else
					{
                        ProgressionManager.Get().AddResearcher(1);
                    }
				}
			}

            // Runs on any R press without left shift: it takes the selected agents, or all agents
            // when none are selected, but respawns them only when ctrl and alt are both held, each
            // at its current location with its class.
            if (Input.GetKeyDown(KeyCode.R) && !Input.GetKey(KeyCode.LeftShift))
            {
				List<AgentAI> agents = Manager.GetInputControl().GetSelectedAgents();
                if (agents.Count == 0)
                {
                    Debug.Log("Force respawning all agents");
                    agents = AgentAI.GetAgents();
                }
                else
                {
                    Debug.Log("Force respawning selected agents");
                }

				foreach(AgentAI agent in agents)
				{
					if (ctrlDown)
					{
						if (altDown)
						{
							Manager.LocalPlayer.ClientRespawnAtCurrentLocation(agent.GetClass());
						}
					}
				}
			}
            // ctrl+alt+C adds every non-player entity found within 10000 units of the origin as a
            // cloneable. shift+C adds the selected non-player entities, or a new cloneable from a
            // random civilian template when none are selected.
            if (Input.GetKeyDown(KeyCode.C)) 
            {
				//add existing objects to Cloneables
                if (ctrlDown && altDown)
                {
                    List<UID> targets = AIWorld.Get().FindGroup((int)GroupIDMulti.NonPlayerEnts, Vector3.zero, 10000f, null);
                    Manager.GetCloneManager().AddCloneables(targets.Select(uid => uid.GetComponent<AIEntity>()).ToList());
                }
                else if(shiftDown)
                {
					//Clone one or more selected characters
                    List<AIEntity> selected = Manager.GetInputControl().GetNonPlayerSelectedEntities();
                    if (selected.Count > 0)
                    {
						Debug.Log("Adding selected entity as clonebale");
                        Manager.GetCloneManager().AddCloneables(selected);
                    }
                    else
                    {
						Debug.Log("Adding random clonebale");
                        Manager.GetCloneManager().NewCloneableFromPrefab(Manager.GetAIWorld().CivTemplates.RandomElement(), false);
                    }
                }
            }

			// ctrl+alt+S adds all skills.
			if (Input.GetKeyDown(KeyCode.S))
			{
				if (altDown)
				{
					if (ctrlDown)
					{
						Manager.GetSkillManager().AddAllSkills();
					}
				}
			}

			// shift+O cycles the owners of the selected agents, or of all agents when none are
			// selected.
			if (Input.GetKeyDown(KeyCode.O))
			{
				if (shiftDown)
				{
                    List<AgentAI> agents = Manager.GetInputControl().GetSelectedAgents();

                    if (!agents.Any())
                    {
                        agents = AgentAI.GetAgents();
                    }

                    Manager.GetNetworkManager().PlayerManager.CycleAgentOwners(agents);
				}
			}

            // ctrl+shift+Y delivers every district message; shift+Y alone delivers the next
            // message for each District value from 0 to 7.
            if (Input.GetKeyDown(KeyCode.Y))
            {
                if (shiftDown)
                {
                    if(ctrlDown)
                    {
                        Manager.GetMessageManager().DeliverAllDistrictMessages();
                    }
                    else
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            Manager.GetMessageManager().DeliverNextDistrictMessage((District)i, "MessageManager.DeliverNextDistrictMessages");
                        }   
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.A))
			{
				if (shiftDown)
				{
					m_DEBUG_InfiniteAmmo = !m_DEBUG_InfiniteAmmo;
					Manager.GetUIManager().GetEventPopUpUi().AddMessage("Infinite Ammo " + (!m_DEBUG_InfiniteAmmo ? "disabled" : "enabled"), null, null, 50, false);
				}
			}
			// shift+M adds 10000 funds.
			if (Input.GetKeyDown(KeyCode.M))
			{
                if (shiftDown)
				{
					Manager.GetMoneyManager().OffsetFunds(10000.0f, true, true);
				}
			}

            // These use GetKey, so the offsets repeat every frame while the keys are held.
            // ctrl+PageUp or PageDown moves the target height by 1 with alt, otherwise the camera
            // height by 0.3, or by 2 with shift as well.
            if (ctrlDown)
			{
				if(Input.GetKey(KeyCode.PageUp))
				{
	                if (altDown)
	                {
						Manager.GetCamera().OffsetTargetHeight(1);
					}
					else
	                {
						Manager.GetCamera().OffsetCameraHeight(1 * (!shiftDown ? 0.3f : 2f));
					}
				}
				else if(Input.GetKey(KeyCode.PageDown))
				{
	                if (altDown)
	                {
						Manager.GetCamera().OffsetTargetHeight(-1);
					}
					else
	                {
						Manager.GetCamera().OffsetCameraHeight(-1 * (!shiftDown ? 0.3f : 2f));
					}
				}
			}

            // With shift held, comma and period change rotation speed by 1 per frame. Adding ctrl
            // makes the brackets change pan speed by 0.25, adding alt makes them change pan
            // smoothing by 0.01, and the scroll wheel shifts the minimum zoom by the negative of
            // the scroll amount.
            if (shiftDown)
            {
                if(Input.GetKey(KeyCode.Comma))
                {
                    Manager.GetCamera().OffsetRotationSpeed(-1.0f);
                }
                else if(Input.GetKey(KeyCode.Period))
                {
                    Manager.GetCamera().OffsetRotationSpeed(1.0f);
                }

				if (ctrlDown)
				{
					float panOffset = 0.25f;
					if(Input.GetKey(KeyCode.LeftBracket))
					{
						Manager.GetCamera().OffsetPanSpeed(-panOffset);
					}
					else if(Input.GetKey(KeyCode.RightBracket))
					{
						Manager.GetCamera().OffsetPanSpeed(panOffset);
					}
				}

				if(altDown)
				{
					float panOffset = 0.01f;

					if (Input.GetKey(KeyCode.LeftBracket))
					{
						Manager.GetCamera().OffsetPanSmooth(-panOffset);
					}
					else if (Input.GetKey(KeyCode.RightBracket))
					{
						Manager.GetCamera().OffsetPanSmooth(panOffset);
					}
				}
				float buttonScroll = Input.GetAxis("Mouse ScrollWheel");
				if (buttonScroll != 0f)
				{
					Manager.GetCamera().OffsetMinZoom(-buttonScroll);
				}
			}
			// shift+/ toggles ignoring the camera limits.
			if (shiftDown)
			{
				if (Input.GetKeyDown(KeyCode.Slash))
				{
					m_IgnoreCameraLimits = !m_IgnoreCameraLimits;
					Manager.GetUIManager().GetEventPopUpUi().AddMessage("Ignore camera limits " + (!m_IgnoreCameraLimits ? "disabled" : "enabled"), null, null, 50, false);

				}
			}

			if (Input.GetKeyDown(KeyCode.L))
			{
				if (shiftDown)
				{
                    // ctrl+shift+L reloads the language file; shift+L alone moves to the next
                    // language.
                    if (ctrlDown)
                    {
                        Manager.GetUIManager().ShowWarningPopup("Reload language file", 3.0f);
                        TextManager.Get().LoadLocXML();
                    }
                    else
                    {
						// Steps to the next enum value and falls back to the first supported
						// language when that value is not supported, so stepping past the last
						// supported language wraps to the first.
						var language = TextManager.Get().m_Language;
						language++;
						if (!TextManager.SupportedLanguages.Contains(language))
						{
							language = TextManager.SupportedLanguages.First();
						}
						Manager.GetUIManager().ShowWarningPopup("Language set to: " + language, 3.0f);
						TextManager.SetLanguage(language);
                    }
                }
			}

			// F8 goes through the input control's own key check with a label, after checking that
			// the manager and input control exist.
			if (Manager.Exists())
				if (Manager.GetInputControl() != null)
					if (Manager.GetInputControl().GetKeyDown(KeyCode.F8, "Debug:Recall All Reinforcements", null))
						SquadManager.Get().RecallAllReinforcements();

		}
	}

	/// <summary>
	/// Only records the value, so Update's comparison stops calling it; nothing else is applied
	/// here.
	/// </summary>
	private void SetInfiniteEnergy(bool val)
	{
		m_DEBUG_InfiniteEnergyLastTurn = val;
	}

    /// <summary>
    /// Returns without recording while the manager or UI manager is not ready, so Update keeps
    /// retrying each frame until the hide or show goes through.
    /// </summary>
    private void SetHideUI(bool val)
    {
        if (!Manager.IsValid() || Manager.GetUIManager() == null)
        {
            return;
        }

        m_DEBUG_HideUILastTurn = val;
        if (val)
        {
            Manager.GetUIManager().Hide();
        }
        else
        {
            Manager.GetUIManager().Show();
        }
    }

    /// <summary>
    /// Builds the same path as Load and creates the folder if needed; FileMode.Create replaces any
    /// existing file. m_Version is stamped 1 before writing, so Load can recognise files written
    /// before versioning by their 0. Any exception is logged and not rethrown.
    /// </summary>
    public void Save(string _path)
    {
        string path = _path;
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UserOptions));

        string s_ParentCurrentUser =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        s_ParentCurrentUser += Path.DirectorySeparatorChar + "SatelliteReign";
        
        Directory.CreateDirectory(s_ParentCurrentUser);
        s_ParentCurrentUser += Path.DirectorySeparatorChar + path;

        try
        {
            using (FileStream WriteFileStream = new FileStream(s_ParentCurrentUser, FileMode.Create))
            {
                m_UserOptions.m_Version = 1;

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = System.Text.Encoding.UTF8;
                XmlWriter writer = XmlWriter.Create(WriteFileStream, settings);

                serializer.Serialize(writer, m_UserOptions);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Options.xml failed to save " + e.ToString());
        }
    }

    /// <summary>
    /// Deep copy through the KeyRemap copy constructor, so later edits to either list leave the
    /// other alone; the ref list is only read.
    /// </summary>
    public static List<KeyRemap> CopyKeys(ref List<KeyRemap> _copy)
    {
        List<KeyRemap> keyCopy = new List<KeyRemap>();
        foreach (KeyRemap remap in _copy)
        {
            KeyRemap keys = new KeyRemap(remap);
            keyCopy.Add(keys);
        }
        return keyCopy;
    }

    /// <summary>
    /// Loads the standard options file into the instance.
    /// </summary>
    public static void LoadOptions()
    {
        DebugOptions.Load(DebugOptions.OptionsFileName);
    }
    
    /// <summary>
    /// Writes the standard options file, then notifies listeners.
    /// </summary>
    public void SaveOptions()
    {
        Save(OptionsFileName);
        if (OnOptionsSaved != null)
        {
            OnOptionsSaved();
        }
    }

    /// <summary>
    /// On success this replaces m_UserOptions as a whole, validates string lengths, upgrades
    /// version 0 files, repairs the key list, forces some display options, clears the gameplay
    /// options and checks the port. On any exception, such as a missing file or bad XML, it records
    /// the current screen setup and writes a fresh file.
    /// </summary>
    public static void Load(string _path)
    {
        bool update = false;

        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(UserOptions));
        string path = _path; 
        Debug.Log(" use options file " + path);
        string s_ParentCurrentUser =
           Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        s_ParentCurrentUser += Path.DirectorySeparatorChar + "SatelliteReign";
        s_ParentCurrentUser += Path.DirectorySeparatorChar + path;

        try
        {
            using (FileStream ReadFileStream = new FileStream(s_ParentCurrentUser, FileMode.Open))
            {
                // Falls back to searching the scene when the static is not set; if both give null,
                // the next dereference throws and the catch below handles it.
                DebugOptions dbg = Get();
                if (dbg == null)
                {
                    // Sometimes returns null if a script is being refreshed. Exceptions = bad.
                    dbg = GameObject.FindObjectOfType<DebugOptions>();
                }

                // Captured once, before the first deserialization overwrites m_UserOptions, so it
                // holds the keys from the field initializer or inspector.
                if (m_DefaultKeys == null)
                {
                    m_DefaultKeys = CopyKeys(ref dbg.m_UserOptions.m_Keys);
                }

                Debug.Log("default key remapper has this many keys " + m_DefaultKeys.Count);
                using (XmlReader reader = XmlReader.Create(ReadFileStream))
                {
                    dbg.m_UserOptions = serializer.Deserialize(reader) as UserOptions;
                }

                StringLengthAttribute.ValidateFields(dbg.m_UserOptions, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

                // Files written before Save began stamping version 1 get edge scrolling turned on.
                if (dbg.m_UserOptions.m_Version == 0)
                {
                    dbg.m_UserOptions.m_ScrollWithMouseAtEdge = true;
                }
                // A list with fewer than 10 keys is replaced entirely by the defaults: 9 saved
                // keys become the 15 defaults, while 10 are kept and topped up below.
                if (dbg.m_UserOptions.m_Keys == null || dbg.m_UserOptions.m_Keys.Count < 10)
                {
                    Debug.Log("loaded key remapper has no keys use default ");
                    dbg.m_UserOptions.m_Keys = CopyKeys(ref m_DefaultKeys);
                }
				// Maps each id to the index of its first remap; empty ids are skipped, and later
				// duplicates are logged but left in the list.
				Dictionary<string, int> existingIds = new Dictionary<string, int>();
			    for (int i = 0; i < dbg.m_UserOptions.m_Keys.Count; i++)
			    {
			        var keyRemap = dbg.m_UserOptions.m_Keys[i];
			        if (string.IsNullOrEmpty(keyRemap.m_ID))
			        {
			            continue;
			        }

			        if (existingIds.ContainsKey(keyRemap.m_ID))
			        {
			            Debug.LogWarning("Duplicate key found " + keyRemap.m_ID);
			            continue;
			        }

			        existingIds.Add(keyRemap.m_ID, i);
			    }

				// Appends a copy of each default whose id the loaded list lacks, in the defaults'
				// order; a file missing "SelectAllAgents" gets that remap bound to C at the end.
				for(int i = 0; i < m_DefaultKeys.Count; i ++)
				{
					if(!existingIds.ContainsKey(m_DefaultKeys[i].m_ID))
					{
						dbg.m_UserOptions.m_Keys.Add(new KeyRemap(m_DefaultKeys[i]));
					}
				}

                // Forced on each successful load whatever the file held.
                dbg.m_UserOptions.m_HDR = true;
                dbg.m_UserOptions.m_HDRToneMapping = true;
                dbg.m_UserOptions.m_XrayEnabled = true;

                dbg.m_UserOptions.m_SSREnabled = false;

                // The five gameplay options never survive a load, because this clears them.
                dbg.SetDefaultGamePlayOptions();
                ValidateServerPort(dbg);
            }
        }
        catch (System.Exception e)
        {
            // Marks the file to be written below; the screen sync makes that file hold the current
            // resolution and fullscreen state.
            update = true;
 
            SyncScreenConfig();
            Debug.LogError("Options.xml probably never saved at " + s_ParentCurrentUser + " exception: " + e.ToString () 
                + " set width " + Get().m_UserOptions.m_ResWidth + " height "+ Get().m_UserOptions.m_ResHeight);
        }
        
        //backup plan if no keys saved.
        if (m_DefaultKeys == null)
        {
            DebugOptions dbg = Get();
            m_DefaultKeys = CopyKeys(ref dbg.m_UserOptions.m_Keys);
            update = true;
        }

        // Writes the file after a failed read or a late default capture, so the next launch finds
        // one.
        if (update)
        {
            Get().Save(DebugOptions.OptionsFileName);
        }

    }

    /// <summary>
    /// Keeps the port string when it parses to a number other than 0 and no greater than 65535: "",
    /// "abc", "0" and "70000" are replaced by the network manager's default port, while "7777" is
    /// kept.
    /// </summary>
    private static void ValidateServerPort(DebugOptions dbg)
    {
        int port = 0;
        if (string.IsNullOrEmpty(dbg.m_UserOptions.m_MPPort) 
            || !Int32.TryParse(dbg.m_UserOptions.m_MPPort, out port)
            || port == 0
            || port > 65535)
        {
            dbg.m_UserOptions.m_MPPort = SrNetworkManager.DefaultPort.ToString();
        }
    }

    /// <summary>
    /// True only when all five gameplay options are off.
    /// </summary>
    public bool DefaultGamePlayOptions()
    {
        return (!m_UserOptions.m_IronmanMode && !m_UserOptions.m_UberDamage && !m_UserOptions.m_RealtimeWithPause && !m_UserOptions.m_SupportTeam && !m_UserOptions.m_SkipTutorial);
    }

    /// <summary>
    /// Clears the five gameplay options; Load calls this after every successful read.
    /// </summary>
    public void SetDefaultGamePlayOptions()
    {
        m_UserOptions.m_SkipTutorial = false;
        m_UserOptions.m_IronmanMode = false;
         m_UserOptions.m_UberDamage = false;
        m_UserOptions.m_RealtimeWithPause = false;
         m_UserOptions.m_SupportTeam = false;
    }

    /// <summary>
    /// Copies four gameplay options onto the configuration; skip tutorial is not among them.
    /// </summary>
    public void SyncGamePlayOptions(UserConfiguration userConfiguration)
    {
        userConfiguration.IronmanMode = m_UserOptions.m_IronmanMode;
         userConfiguration.UberDamage = m_UserOptions.m_UberDamage;
        userConfiguration.RealtimeWithPause = m_UserOptions.m_RealtimeWithPause;
         userConfiguration.SupportTeam = m_UserOptions.m_SupportTeam;
    }
    
	/// <summary>
	/// Records the current resolution and fullscreen state into the options; Load uses it when no
	/// file could be read.
	/// </summary>
	public static void SyncScreenConfig()
	{
        Get().m_UserOptions.m_ResWidth = Screen.width;
        Get().m_UserOptions.m_ResHeight = Screen.height;
        Get().m_UserOptions.m_ResFullScreen = Screen.fullScreen;
    }


    /// <summary>
    /// Removes in place, from the live key list, every remap that ValidKeyMapper rejects.
    /// </summary>
    public static void ValidateKeyMappings()
    {
        UserOptions userOptions = DebugOptions.GetUser();
		var listToValidate   = userOptions.m_Keys;
        listToValidate.RemoveAll(remap => !DebugOptions.ValidKeyMapper(remap));
    }

    /// <summary>
    /// An empty remap is invalid. A remap for which GetAbilityId gives -1 is valid, and one tied to
    /// an ability is valid only when the ability manager reports UI for it.
    /// </summary>
    public static bool ValidKeyMapper(KeyRemap kr)
    {
        if (kr.Empty())
        {
            return false;
        }
        int abilityId     = KeyRemapper.GetAbilityId(kr);
        return abilityId == -1 || Manager.GetAbilityManager().AbilityHasUI(abilityId);
    }

	/// <summary>
	/// Replaces the live keys with a fresh copy of the defaults, so later edits cannot change the
	/// defaults, then re-initialises the key remapper. m_DefaultKeys must have been set by Load
	/// before this is called.
	/// </summary>
	internal void RestoreDefaultKeys()
	{
		DebugOptions dbg = Get();
		if (dbg == null)
		{
			// Sometimes returns null if a script is being refreshed. Exceptions = bad.
			dbg = GameObject.FindObjectOfType<DebugOptions>();
		}
		dbg.m_UserOptions.m_Keys = CopyKeys(ref m_DefaultKeys);
		Manager.GetKeyRemapper().Init();
	}

    /// <summary>
    /// Counts loaded Material objects grouped by their ToString text and returns one "text - count"
    /// line per group, sorted by the text; three materials printing the same text give one line
    /// ending " - 3".
    /// </summary>
    public static string GetMaterialsDump()
    {
        Dictionary<string, int> results = new Dictionary<string, int>();
        UnityEngine.Object[] materials = GameObject.FindObjectsOfType(typeof(Material));

        foreach (UnityEngine.Object mat in materials)
        {
            string key = mat.ToString();

            if (results.ContainsKey(key))
            {
                results[key]++;
            }
            else
            {
                results.Add(key, 1);
            }
        }

        //build output string
        string output = string.Empty;

        foreach (string key in results.Keys.OrderBy(x => x))
        {
            Utils.AddLine(ref output, key + " - " + results[key]);
        }

        return output;
    }

    /// <summary>
    /// Reads arguments into the instance; the multiplayer strings are filled only while empty, so
    /// values already set are kept.
    /// </summary>
    public static void ReadCommandLine()
    {
        if (!string.IsNullOrEmpty(DebugOptions.Get().m_CommandLineArgs))
        {
            Utils.AddCommandLineArgs(DebugOptions.Get().m_CommandLineArgs);
        }

	    if (string.IsNullOrEmpty(DebugOptions.Get().m_MPServerAddress))
	    {
	        Utils.TryReadArg(CommandLineOptions.ConnectHostArgs, ref DebugOptions.Get().m_MPServerAddress);
	    }

        if (string.IsNullOrEmpty(DebugOptions.Get().m_MPUnityMatchId))
	    {
	        Utils.TryReadArg(CommandLineOptions.ConnectRelayServer, out DebugOptions.Get().m_MPUnityMatchId);
	    }

        if (string.IsNullOrEmpty(DebugOptions.Get().m_MPSteamLobbyId))
	    {
	        Utils.TryReadArg(CommandLineOptions.ConnectLobbyArgs, ref DebugOptions.Get().m_MPSteamLobbyId);
	    }

        if (string.IsNullOrEmpty(DebugOptions.Get().m_MPPlayerName))
	    {
	        Utils.TryReadArg(CommandLineOptions.PlayerNameArgs, ref DebugOptions.Get().m_MPPlayerName);
	    }

        if (Utils.IsOnCommandLine(CommandLineOptions.NoSplash))
        {
            DebugOptions.Get().m_HideSplashScreen = true;
        }

        // The debug argument turns on general and network logging and keeps the debug page at
        // None; the statics pick this up on the next Update.
        if (Utils.IsOnCommandLine(CommandLineOptions.DebugEnabled))
		{
			DebugOptions.Get().m_DebugEnabled = true;
			DebugOptions.Get().m_DebugNetEnabled = true;
			DebugOptions.Get().m_DEBUG_DebugTextStartPage = DebugPage.None;
			DEBUG_text.ms_CurrentPageIndex = (int)DebugPage.None;
		}

        if (Utils.IsOnCommandLine(CommandLineOptions.DisableSyncPos))
        {
            DebugOptions.Get().m_DisableSyncPos = true;
        }

        string fakeVersionStr;
        if (Utils.TryReadArg(CommandLineOptions.ForceVersion, out fakeVersionStr))
        {
            System.Version tempVersion = new System.Version(fakeVersionStr);
            m_FakeVersion = new System.Version(tempVersion.Major != -1 ? tempVersion.Major : 0, tempVersion.Minor != -1 ? tempVersion.Minor : 0, tempVersion.Build != -1 ? tempVersion.Build : 0, tempVersion.Revision != -1 ? tempVersion.Revision : BuildVersion.m_ChangeList);
            Debug.LogWarningFormat("Forcing version number {0} from command line", m_FakeVersion);
        }

		    if (Utils.IsOnCommandLine(CommandLineOptions.NoPunchThroughConnect))
		    {
		        DebugOptions.Get().m_MPNoPunchThroughConnect = true;
		    }

	    if (Utils.IsOnCommandLine(CommandLineOptions.NoDirectConnect))
	    {
	        DebugOptions.Get().m_MPNoDirectConnect = true;
	    }

	    if (Utils.IsOnCommandLine(CommandLineOptions.EnableMultiplayer))
	    {
	        SrNetworkManager.m_MpEnabled = true;
	    }
	    // Always called, after the multiplayer switch may have been set above.
	    SrNetworkManager.SetGlobalNetLoggingLevel();
    }

    /// <summary>
    /// Rejects levels outside the configured quality names, then applies the level and reapplies
    /// the option overrides for it.
    /// </summary>
    protected static void SetQualityLevel(int _level)
    {
        if (_level < 0 || _level >= QualitySettings.names.Length)
        {
            Debug.LogErrorFormat("Quality setting {0} out of bounds", _level);
            return;
        }
        QualitySettings.SetQualityLevel(_level);
        Get().ConfigureQualitySettings();
    }

    /// <summary>
    /// Runs the quality change as a coroutine on the instance, so it can wait on the restart
    /// message box.
    /// </summary>
    public static Coroutine DoSetQualityLevel(int _level)
    {
        return Get().StartCoroutine(SetQualityCoroutine(_level));
    }

    /// <summary>
    /// Compares against the stored level rather than the active one. Moving onto or off level 0
    /// only stores the level behind a restart-required message box, so it takes effect on a later
    /// launch; going from 2 to 0 needs a restart, while 1 to 3 applies at once.
    /// </summary>
    static IEnumerator SetQualityCoroutine(int _level)
    {
        if (GetConfiguredQualityLevel() == _level)
        {
            yield break;
        }

        var restartRequried = false;
        if (QualitySettings.GetQualityLevel() == DebugOptions.HalfResQualityLevel && _level != DebugOptions.HalfResQualityLevel)
        {
            restartRequried = true;
        }
        else if (QualitySettings.GetQualityLevel() != DebugOptions.HalfResQualityLevel && _level == DebugOptions.HalfResQualityLevel)
        {
            restartRequried = true;
        }

        if (restartRequried)
        {
            yield return Manager.GetUIManager().DoModalMessageBox(TextManager.GetLoc("MENU_VIDEO_Quality", true), TextManager.GetLoc("RESTART_REQUIRED", true), InputBoxUi.InputBoxTypes.MbOk);
            PlayerPrefs.SetInt(GraphicsQualityKey, _level);
        }
        else
        {
            SetQualityLevel(_level);
            PlayerPrefs.SetInt(GraphicsQualityKey, _level);
        }
    }

    /// <summary>
    /// PlayerPrefs.GetInt gives 0 when the key is missing, so with nothing stored this reports the
    /// half-resolution level and a request for 0 is treated as already configured.
    /// </summary>
    public static int GetConfiguredQualityLevel()
    {
        return PlayerPrefs.GetInt(GraphicsQualityKey);
    }
}
