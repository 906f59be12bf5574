/*
 * Keeps one networked game-state object per session that the host writes and every client mirrors:
 * time scale, game time, the host user's logo and colour, game-complete and god-mode flags,
 * progression bonus flags and the Steam lobby id. The host reads local sources each frame or on
 * ProgressionManager and UserConfiguration events, and assigns the Networkm_ setters; OnSerialize
 * packs the dirty values and OnDeserialize on clients routes them back through the same hook
 * methods. One-off world events (beacons, valves, CCTV, hackables, alarms, pings) go out as RPCs
 * through CallRpc methods that write an id the static constructor maps to a matching Invoke
 * reader. Remote clients apply what they receive to TimeManager, SaveGame, ProgressionManager and
 * the Steam lobby.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

public class NetworkGameManager : NetworkBehaviour
{
	/// <summary>
	/// Both values are handed to Utils.IsSet and Utils.Set on m_Flags, so the two booleans travel
	/// together inside the single m_Flags SyncVar.
	/// </summary>
	public static readonly int GameCompleteFlag = 0;
	public static readonly int GodModeOn = 1;

	/// <summary>
	/// Hook names here must match the methods below; the SyncVar setters call them on the host and
	/// OnDeserialize calls them on clients.
	/// </summary>
	[SyncVar(hook = "OnTimeScaleChanged")]
	protected float m_TimeScale;

	[SyncVar(hook = "OnGameTimeChanged")]
	private float m_GameTime;
	[SyncVar(hook = "OnLogoNameChanged")]
	private string m_LogoName;
	[SyncVar(hook = "OnUserColorChanged")]
	private Color m_UserColor;
	/// <summary>
	/// Has no hook: OnDeserialize assigns it straight to the field, so clients only see changes
	/// when GameComplete or GodMode is read.
	/// </summary>
	[SyncVar]
	private int m_Flags;
	[SyncVar(hook="OnSyncGlobalBonusFlags")]
	public int m_GlobalBonusFlags;
	[SyncVar(hook = "OnSteamLobbyChanged")]
    protected ulong m_SteamLobbyId;

	/// <summary>
	/// Time.time of the last game-time push; starting at zero means the first push happens once
	/// Time.time passes m_GameTimeUpdateInterval.
	/// </summary>
	private float m_LastGameTimeUpdateTime;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy through AssignSingletonRef and ReleaseSingletonRef;
	/// Get returns it and can be null outside that window.
	/// </summary>
	private static NetworkGameManager _instance;

	/// <summary>
	/// Only created on remote clients in OnStartClient; it holds the host's time scale so the
	/// client runs at the same speed.
	/// </summary>
	protected TimeManager.TimeScaler m_ClientTimeScaler;
    private SyncListInt m_DistrictBonusFlags = new SyncListInt();
    private SyncListInt m_FactionBonusFlags = new SyncListInt();

    /// <summary>
    /// Seconds between game-time pushes from the host; at 3, values pushed at Time.time 10 and
    /// again just after 13.
    /// </summary>
    private float m_GameTimeUpdateInterval = 3f;

    /// <summary>
    /// Ids written into each RPC or sync-list message; the static constructor binds each id to its
    /// Invoke handler, and the CallRpc methods write the same id so the receiver finds that
    /// handler.
    /// </summary>
    private static int kListm_DistrictBonusFlags;
    private static int kListm_FactionBonusFlags;
    private static int kRpcRpcSetRelayBeaconState;
    private static int kRpcRpcSetPoisonValveState;
    private static int kRpcRpcCCTVSetState;
    private static int kRpcRpcPlayAlarmSound;
    private static int kRpcRpcSetHardwireableState;
    private static int kRpcRpcSetHackableState;
    private static int kRpcRpcCCTVUpdateTargets;
    private static int kRpcRpcSyncCompoundBonusFlag;
    private static int kRpcRpcCreateCustomPing;

    /// <summary>
    /// Registers every RPC and sync-list handler once per type, before any instance exists, so
    /// incoming messages for these ids can be dispatched to the static Invoke methods below.
    /// </summary>
    static NetworkGameManager()
    {
        kRpcRpcSetRelayBeaconState = 1680428635;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcSetRelayBeaconState, InvokeRpcRpcSetRelayBeaconState);
        kRpcRpcSetPoisonValveState = 1193281800;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcSetPoisonValveState, InvokeRpcRpcSetPoisonValveState);
        kRpcRpcCCTVSetState = -1930067372;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcCCTVSetState, InvokeRpcRpcCCTVSetState);
        kRpcRpcPlayAlarmSound = 374216437;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcPlayAlarmSound, InvokeRpcRpcPlayAlarmSound);
        kRpcRpcSetHardwireableState = 684402248;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcSetHardwireableState, InvokeRpcRpcSetHardwireableState);
        kRpcRpcSetHackableState = 345705143;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcSetHackableState, InvokeRpcRpcSetHackableState);
        kRpcRpcCCTVUpdateTargets = -347817452;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcCCTVUpdateTargets, InvokeRpcRpcCCTVUpdateTargets);
        kRpcRpcSyncCompoundBonusFlag = 1641104546;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcSyncCompoundBonusFlag, InvokeRpcRpcSyncCompoundBonusFlag);
        kRpcRpcCreateCustomPing = 1608154434;
        RegisterRpcDelegate(typeof(NetworkGameManager), kRpcRpcCreateCustomPing, InvokeRpcRpcCreateCustomPing);
        kListm_DistrictBonusFlags = -256428681;
        RegisterSyncListDelegate(typeof(NetworkGameManager), kListm_DistrictBonusFlags, InvokeSyncListm_DistrictBonusFlags);
        kListm_FactionBonusFlags = -1350320349;
        RegisterSyncListDelegate(typeof(NetworkGameManager), kListm_FactionBonusFlags, InvokeSyncListm_FactionBonusFlags);
        NetworkCRC.RegisterBehaviour("NetworkGameManager", 0);
    }

    /// <summary>
    /// Wraps the raw ulong SyncVar in a CSteamID; the setter goes through Networkm_SteamLobbyId so
    /// the change is marked dirty and, on the host, OnSteamLobbyChanged runs.
    /// </summary>
    public CSteamID SteamLobbyId
    {
        get
        {
            return new CSteamID(m_SteamLobbyId);
        }
        set
        {
            Networkm_SteamLobbyId = value.m_SteamID;
        }
    }

    public static NetworkGameManager Get()
    {
        return _instance;
    }

    /// <summary>
    /// True only when the manager instance exists and a current user has finished configuration.
    /// </summary>
    public static bool UserConfigurationReady
    {
        get
        {
            return Get() && SaveGame.CurrentUser != null && SaveGame.CurrentUser.IsConfigurationComplete();
        }
    }

    /// <summary>
    /// Reads and writes one flag inside m_Flags; the setter assigns through Networkm_Flags so bit
    /// 16 is marked dirty and clients receive the new value.
    /// </summary>
    public bool GameComplete
    {
        get
        {
            return Utils.IsSet(GameCompleteFlag, m_Flags);
        }
        set
        {
            Networkm_Flags = Utils.Set(GameCompleteFlag, value, m_Flags);
        }
    }

    public bool GodMode
    {
        get
        {
            return Utils.IsSet(GodModeOn, m_Flags);
        }
        set
        {
            Networkm_Flags = Utils.Set(GodModeOn, value, m_Flags);
        }
    }


    /// <summary>
    /// Binds both sync lists to this behaviour with their registered ids, so they can send and
    /// receive changes from the start.
    /// </summary>
    private void Awake ()
    {
        this.AssignSingletonRef(ref _instance);

        m_DistrictBonusFlags.InitializeBehaviour(this, kListm_DistrictBonusFlags);
        m_FactionBonusFlags.InitializeBehaviour(this, kListm_FactionBonusFlags);
    }

    private void OnDestroy()
    {
        // Unsubscribes only where OnStartServer subscribed, that is, anywhere except a remote
        // client.
        if (!SrNetworkManager.RemoteClient)
        {
            UserConfiguration.LogoChangedEvent -= OnLogoChanged;

            var prog = Manager.GetProgressionManager();
            prog.OnGlobalBonusFlagsChange -= OnGlobalBonusFlagsChange;
            prog.OnDistrictBonusFlagsChange -= OnDistrictBonusFlagsChange;
            prog.OnFactionBonusFlagsChange -= OnFactionBonusFlagsChange;
            prog.OnCompoundBonusFlagsChange -= OnCompoundBonusFlagsChange;
        }

        // Removal is a no-op when no scaler exists, so running both here and in OnNetworkDestroy
        // is harmless.
        RemoveClientTimeScaler();
        TimeManager.ResetOverrideGameTime();

        this.ReleaseSingletonRef(ref _instance);
    }

    /// <summary>
    /// The host refreshes time scale and game time each frame; every peer runs UpdateGodMode, which
    /// decides direction by role.
    /// </summary>
    private void Update()
    {
        if (isServer)
        {
            UpdateTimeScale();
            UpdateGameTime();
        }
        UpdateGodMode();
    }

    /// <summary>
    /// A remote client copies the host's god-mode flag into its own debug options each frame; the
    /// host pushes its local debug setting into GodMode only when the two differ, which avoids
    /// re-dirtying m_Flags every frame.
    /// </summary>
    private void UpdateGodMode()
    {
        if (SrNetworkManager.RemoteClient)
        {
            DebugOptions.Get().m_DEBUG_GodMode = GodMode;
        }
        else if (DebugOptions.Get().m_DEBUG_GodMode != GodMode)
        {
            GodMode = DebugOptions.Get().m_DEBUG_GodMode;
        }
    }

    /// <summary>
    /// Assigns first so m_GameTime holds the new value before it is handed to TimeManager as the
    /// override game time.
    /// </summary>
    private void OnGameTimeChanged(float newGameTime)
    {
        Networkm_GameTime = newGameTime;
        TimeManager.SetOverrideGameTime(m_GameTime);
    }


    /// <summary>
    /// On a remote client the host's logo is written into the local user's configuration;
    /// UpdateUserConfiguration copies both logo and colour, so either change reapplies both.
    /// </summary>
    private void OnLogoNameChanged(string logoName)
    {
        Networkm_LogoName = logoName;

        if (SrNetworkManager.RemoteClient)
        {
            UpdateUserConfiguration();
        }
    }

    /// <summary>
    /// Overwrites the local current user's logo and colour with the host's values and recolours
    /// wardrobe trim; SaveGame.CurrentUser must be non-null, which OnStartClient waits for.
    /// </summary>
    private void UpdateUserConfiguration()
    {
        Debug.Log("Updated configuration received from host");
        SaveGame.CurrentUser.UserConfiguration.Logo = m_LogoName;
        SaveGame.CurrentUser.UserConfiguration.UserColor = m_UserColor;
        WardrobeManager.SetAllTrimColor(m_UserColor);
    }

    private void OnUserColorChanged(Color color)
    {
        Networkm_UserColor = color;

        if (SrNetworkManager.RemoteClient)
        {
            UpdateUserConfiguration();
        }
    }

    /// <summary>
    /// The host already runs at Time.timeScale, so only non-server peers forward the synced value
    /// into their client time scaler.
    /// </summary>
    protected void OnTimeScaleChanged(float newTimeScale)
    {
        Networkm_TimeScale = newTimeScale;

        if (!isServer)
        {
            Debug.LogFormat("Time scale set to {0} by server", newTimeScale);
            m_ClientTimeScaler.TimeScale = m_TimeScale;
        }
    }

    /// <summary>
    /// Throttles game-time sync to once per interval instead of every frame; for example with the
    /// last push at 10 and interval 3, nothing is sent until Time.time exceeds 13.
    /// </summary>
    private void UpdateGameTime()
    {
        if (!SrNetworkManager.RemoteClient && Time.time > m_LastGameTimeUpdateTime + m_GameTimeUpdateInterval)
        {
            Networkm_GameTime = Time.time;
            m_LastGameTimeUpdateTime = Time.time;
        }
    }
    [Server]
    private void UpdateTimeScale()
    {
        // Returns early with a warning when no server is running, so the SyncVar is only ever
        // written by the host.
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void NetworkGameManager::UpdateTimeScale()' called on client");
            return;
        }
        // Compares before assigning so the SyncVar is only dirtied when Time.timeScale actually
        // changes.
        if (m_TimeScale != Time.timeScale)
        {
            Networkm_TimeScale = Time.timeScale;
        }
    }

    /// <summary>
    /// Subscribes to progression and logo events so later changes flow into the SyncVars and sync
    /// lists, then calls OnLogoChanged once so the current logo and colour are published
    /// immediately.
    /// </summary>
    public override void OnStartServer()
    {
        var prog = Manager.GetProgressionManager();
        prog.OnGlobalBonusFlagsChange += OnGlobalBonusFlagsChange;
        prog.OnDistrictBonusFlagsChange += OnDistrictBonusFlagsChange;
        prog.OnFactionBonusFlagsChange += OnFactionBonusFlagsChange;
        prog.OnCompoundBonusFlagsChange += OnCompoundBonusFlagsChange;

        UserConfiguration.LogoChangedEvent += OnLogoChanged;
        OnLogoChanged();

        base.OnStartServer();
    }

    /// <summary>
    /// Copies the host user's logo and colour into the SyncVars; with no current user it logs and
    /// leaves them unchanged.
    /// </summary>
    private void OnLogoChanged()
    {
        if (SaveGame.CurrentUser == null)
        {
            Debug.LogWarning("LogoChangedEvent received with no current user.");
            return;
        }
        Networkm_LogoName = SaveGame.CurrentUser.UserConfiguration.Logo;
        Networkm_UserColor = SaveGame.CurrentUser.UserConfiguration.UserColor;
    }

    /// <summary>
    /// Initial-state deserialization assigns fields without running hooks, so a remote client
    /// pushes the received values into TimeManager, the user configuration, ProgressionManager and
    /// the Steam lobby here by hand.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        if (SrNetworkManager.RemoteClient)
        {
            AddClientTimeScaler();
            // Defers the configuration copy until a current user exists, since
            // UpdateUserConfiguration writes into SaveGame.CurrentUser.
            this.DoWhenTrue(() => SaveGame.CurrentUser != null, UpdateUserConfiguration);

            // Later list changes reach ProgressionManager through these callbacks; the
            // SyncGlobalBonusFlags calls below cover the values already present at spawn.
            m_DistrictBonusFlags.Callback += OnSyncDistrictBonusFlags;
            m_FactionBonusFlags.Callback += OnSyncFactionBonusFlags;
            
            ProgressionManager.Get().SyncGlobalBonusFlags(m_GlobalBonusFlags);
            ProgressionManager.Get().SyncDistrictBonusFlags(m_DistrictBonusFlags);
            ProgressionManager.Get().SyncFactionBonusFlags(m_FactionBonusFlags);
            Manager.GetNetworkManager().DoJoinSteamLobby(SteamLobbyId);
        }
    }

    /// <summary>
    /// Adds a scaler that overrides all others, starting from the last synced time scale;
    /// OnTimeScaleChanged updates it afterwards.
    /// </summary>
    private void AddClientTimeScaler()
    {
        m_ClientTimeScaler = TimeManager.AddTimeScaler(1f);
        m_ClientTimeScaler.OverrideAll = true;
        m_ClientTimeScaler.TimeScale = m_TimeScale;
    }

    public override void OnNetworkDestroy()
    {
        base.OnNetworkDestroy();

        RemoveClientTimeScaler();
        TimeManager.ResetOverrideGameTime();
    }

    /// <summary>
    /// Removes the scaler from TimeManager and clears the field, so repeated calls do nothing.
    /// </summary>
    private void RemoveClientTimeScaler()
    {
        if (m_ClientTimeScaler != null)
        {
            TimeManager.RemoveTimeScaler(m_ClientTimeScaler);
            m_ClientTimeScaler = null;
        }
    }
    /// <summary>
    /// Runs on every client, the host included, and forwards the state to RelayBeaconManager by id.
    /// </summary>
    [ClientRpc]
    public void RpcSetRelayBeaconState(bool a, uint suid)
    {
        RelayBeaconManager.Get().SetBeaconState(a, suid);
    }
    [ClientRpc]
    public void RpcSetPoisonValveState(bool turnLeftOn, bool sound, uint suid)
    {
        // Resolves the id through AIWorld; an unknown id or an object without a PoisonValve is
        // ignored.
        UID suid2 = AIWorld.Get().GetSUID(suid);
        if (suid2 != null)
        {
            PoisonValve component = suid2.GetComponent<PoisonValve>();
            if (component != null)
            {
                component.DoSetState(turnLeftOn, sound);
            }
        }
    }
    [ClientRpc]
    public void RpcCCTVSetState(uint cameraID, CctvCamera.CCTVState s)
    {
        CctvCamera cCTVCamera = GetCCTVCamera(cameraID);
        if (cCTVCamera != null)
        {
            cCTVCamera.DoSetState(s);
        }
    }
    /// <summary>
    /// Static entry point: only a non-remote peer sends the RPC, so calls on remote clients do
    /// nothing; Get must return a live instance.
    /// </summary>
    public static void PlayAlarmSound(Vector3 pos)
    {
        if (!SrNetworkManager.RemoteClient)
        {
            Get().CallRpcPlayAlarmSound(pos);
        }
    }
    [ClientRpc]
    private void RpcPlayAlarmSound(Vector3 pos)
    {
        AudioManager.PlayAlarmSound(pos);
    }
    /// <summary>
    /// Remote clients skip sending; the host broadcasts the hardwired state to all clients, itself
    /// included.
    /// </summary>
    public void SetHardwireableState(uint hardwireableID, bool hardwired)
    {
        if (!SrNetworkManager.RemoteClient)
        {
            CallRpcSetHardwireableState(hardwireableID, hardwired);
        }
    }
    [ClientRpc]
    private void RpcSetHardwireableState(uint hardwireableID, bool hardwired)
    {
        Hardwireable hardwireable = GetHardwireable(hardwireableID);
        if (hardwireable != null)
        {
            hardwireable.DoSetHardwired(hardwired);
        }
    }
    /// <summary>
    /// Like SetHardwireableState, only the non-remote peer sends the hacked state out.
    /// </summary>
    public void SetHackableState(uint hackableID, Hackable.HackableState hackedState)
    {
        if (!SrNetworkManager.RemoteClient)
        {
            CallRpcSetHackableState(hackableID, hackedState);
        }
    }
    [ClientRpc]
    private void RpcSetHackableState(uint hackableID, Hackable.HackableState hackedState)
    {
        Hackable hackable = GetHackable(hackableID);
        if (hackable != null)
        {
            hackable.DoSetState(hackedState);
        }
    }
    /// <summary>
    /// Targets resolve through GetNID, unlike the SUID lookups above; zero ids are skipped and ids
    /// with no AIEntity are dropped, so the list passed on can be shorter than the array.
    /// </summary>
    [ClientRpc]
    public void RpcCCTVUpdateTargets(uint cameraID, uint[] targets)
    {
        CctvCamera cCTVCamera = GetCCTVCamera(cameraID);
        List<AIEntity> list = new List<AIEntity>();
        if (cCTVCamera != null)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] != 0U)
                {
                    AIEntity aIEntity = GetAIEntity(targets[i]);
                    if (aIEntity != null)
                    {
                        list.Add(aIEntity);
                    }
                }
            }
            cCTVCamera.UpdateTargetListFromNetwork(list);
        }
    }
    /// <summary>
    /// These lookups return null when the id is unknown or the object lacks the component; every
    /// RPC handler checks for null before acting.
    /// </summary>
    private CctvCamera GetCCTVCamera(uint cameraID)
    {
        UID suid = AIWorld.Get().GetSUID(cameraID);
        if (suid != null)
        {
            return suid.GetComponent<CctvCamera>();
        }
        return null;
    }
    private Hardwireable GetHardwireable(uint id)
    {
        UID suid = AIWorld.Get().GetSUID(id);
        if (suid != null)
        {
            return suid.GetComponent<Hardwireable>();
        }
        return null;
    }
    private Hackable GetHackable(uint hackableID)
    {
        UID suid = AIWorld.Get().GetSUID(hackableID);
        if (suid != null)
        {
            return suid.GetComponent<Hackable>();
        }
        return null;
    }
    /// <summary>
    /// Looks up by network id (GetNID), unlike the SUID lookups above.
    /// </summary>
    private AIEntity GetAIEntity(uint networkID)
    {
        UID nid = AIWorld.Get().GetNID(networkID);
        if (nid != null)
        {
            return nid.GetComponent<AIEntity>();
        }
        return null;
    }

    /// <summary>
    /// Host-side ProgressionManager handler; assigning through the setter marks bit 32 dirty for
    /// clients.
    /// </summary>
    private void OnGlobalBonusFlagsChange(int flags)
    {
        Networkm_GlobalBonusFlags = flags;
    }

    /// <summary>
    /// Copies the incoming list into the sync list index by index, adding entries past the current
    /// end; for a list of [5,7] and input [1,2,3], entries 0 and 1 are overwritten and 3 is
    /// appended. Entries past the input's length are left unchanged.
    /// </summary>
    private void OnDistrictBonusFlagsChange(List<int> flagList)
    {
        for (int i = 0; i < flagList.Count; i++)
        {
            if (m_DistrictBonusFlags.Count <= i)
            {
                m_DistrictBonusFlags.Add(flagList[i]);
            }
            else
            {
                m_DistrictBonusFlags[i] = flagList[i];
            }
        }
    }

    /// <summary>
    /// Same element-wise copy as OnDistrictBonusFlagsChange, applied to the faction list.
    /// </summary>
    private void OnFactionBonusFlagsChange(List<int> flagList)
    {
        for (int i = 0; i < flagList.Count; i++)
        {
            if (m_FactionBonusFlags.Count <= i)
            {
                m_FactionBonusFlags.Add(flagList[i]);
            }
            else
            {
                m_FactionBonusFlags[i] = flagList[i];
            }
        }
    }

    /// <summary>
    /// Compound bonuses are not held in any SyncVar, so the host relays each change as an RPC.
    /// </summary>
    private void OnCompoundBonusFlagsChange(ProgressionManager.BonusType b, District d, Compound.CompoundType c, bool val) {
        if (!SrNetworkManager.RemoteClient)
        {
            CallRpcSyncCompoundBonusFlag(b, d, c, val);
        }
    }
    [ClientRpc]
    private void RpcSyncCompoundBonusFlag(ProgressionManager.BonusType b, District d, Compound.CompoundType c, bool val)
    {
        // The host also receives its own RPC as a local client; the RemoteClient check stops it
        // from reapplying a value its ProgressionManager already holds.
        if (SrNetworkManager.RemoteClient)
        {
            ProgressionManager.Get().SetCompoundBonus(b, d, c, val);
        }
    }

    /// <summary>
    /// A remote client leaves its current Steam lobby before joining the lobby the host now
    /// reports.
    /// </summary>
    private void OnSteamLobbyChanged(ulong steamId)
    {
        Networkm_SteamLobbyId = steamId;
        if (SrNetworkManager.RemoteClient)
        {
            Manager.GetNetworkManager().LeaveSteamLobby();
            Manager.GetNetworkManager().DoJoinSteamLobby(SteamLobbyId);
        }
    }

    /// <summary>
    /// Runs on the host through the setter and on clients through OnDeserialize, handing the flags
    /// to ProgressionManager.
    /// </summary>
    private void OnSyncGlobalBonusFlags(int flags)
    {
        Networkm_GlobalBonusFlags = flags;
        ProgressionManager.Get().SyncGlobalBonusFlags(flags);
    }

    /// <summary>
    /// Operation and index are ignored: any change resyncs the whole list into ProgressionManager.
    /// </summary>
    private void OnSyncDistrictBonusFlags(SyncList<int>.Operation op, int itemindex)
    {
        ProgressionManager.Get().SyncDistrictBonusFlags(m_DistrictBonusFlags);
    }

    private void OnSyncFactionBonusFlags(SyncList<int>.Operation op, int itemindex)
    {
        ProgressionManager.Get().SyncFactionBonusFlags(m_FactionBonusFlags);
    }

    /// <summary>
    /// Re-sends the current custom map ping, if one exists, so every client recreates it at the
    /// same position.
    /// </summary>
    public static void NetworkBroadcastStates()
    {
        if (MapPing.Get().CustomPing)
        {
            Get().CallRpcCreateCustomPing(MapPing.Get().CustomPing.transform.position);
        }
    }
    [ClientRpc]
    public void RpcCreateCustomPing(Vector3 pos)
    {
        MapPing.Get().CreateCustomPing(pos);
    }

	/// <summary>
	/// Setter pattern shared by the Networkm_ properties: when a local client runs inside the
	/// server, the hook runs first with syncVarHookGuard set, and when the hook assigns back
	/// through this same setter the guard skips the hook, so it does not recurse; SetSyncVar then
	/// stores the value and marks this property's dirty bit.
	/// </summary>
	public float Networkm_TimeScale {
		get {
			return m_TimeScale;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnTimeScaleChanged(value);
				syncVarHookGuard = false;
			}
			// Dirty bit 1; each SyncVar owns one bit (1, 2, 4, 8, 16, 32, 256), and OnSerialize
			// and OnDeserialize test the same bits.
			SetSyncVar(value, ref m_TimeScale, 1u);
		}
	}

	public float Networkm_GameTime {
		get {
			return m_GameTime;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnGameTimeChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_GameTime, 2u);
		}
	}

	public string Networkm_LogoName {
		get {
			return m_LogoName;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnLogoNameChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_LogoName, 4u);
		}
	}

	public Color Networkm_UserColor {
		get {
			return m_UserColor;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnUserColorChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_UserColor, 8u);
		}
	}

	/// <summary>
	/// No hook, so the setter only stores the value and marks bit 16.
	/// </summary>
	public int Networkm_Flags {
		get {
			return m_Flags;
		}
		[param: In]
		set {
			SetSyncVar(value, ref m_Flags, 16u);
		}
	}

	public int Networkm_GlobalBonusFlags {
		get {
			return m_GlobalBonusFlags;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnSyncGlobalBonusFlags(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_GlobalBonusFlags, 32u);
		}
	}

	public ulong Networkm_SteamLobbyId {
		get {
			return m_SteamLobbyId;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard) {
				syncVarHookGuard = true;
				OnSteamLobbyChanged(value);
				syncVarHookGuard = false;
			}
			SetSyncVar(value, ref m_SteamLobbyId, 256u);
		}
	}

	/// <summary>
	/// Client-only dispatcher: a server-only peer logs an error and ignores the message; otherwise
	/// the reader's contents go to the sync list.
	/// </summary>
	protected static void InvokeSyncListm_DistrictBonusFlags(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList m_DistrictBonusFlags called on server.");
			return;
		}
		((NetworkGameManager)obj).m_DistrictBonusFlags.HandleMsg(reader);
	}

	protected static void InvokeSyncListm_FactionBonusFlags(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList m_FactionBonusFlags called on server.");
			return;
		}
		((NetworkGameManager)obj).m_FactionBonusFlags.HandleMsg(reader);
	}

	/// <summary>
	/// Reads arguments in exactly the order CallRpcSetRelayBeaconState wrote them (boolean, then
	/// packed id); the two sides must change together.
	/// </summary>
	protected static void InvokeRpcRpcSetRelayBeaconState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetRelayBeaconState called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcSetRelayBeaconState(reader.ReadBoolean(), reader.ReadPackedUInt32());
	}

	protected static void InvokeRpcRpcSetPoisonValveState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetPoisonValveState called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcSetPoisonValveState(reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadPackedUInt32());
	}

	protected static void InvokeRpcRpcCCTVSetState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCCTVSetState called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcCCTVSetState(reader.ReadPackedUInt32(), (CctvCamera.CCTVState)reader.ReadInt32());
	}

	protected static void InvokeRpcRpcPlayAlarmSound(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcPlayAlarmSound called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcPlayAlarmSound(reader.ReadVector3());
	}

	protected static void InvokeRpcRpcSetHardwireableState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetHardwireableState called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcSetHardwireableState(reader.ReadPackedUInt32(), reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcSetHackableState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetHackableState called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcSetHackableState(reader.ReadPackedUInt32(), (Hackable.HackableState)reader.ReadInt32());
	}

	/// <summary>
	/// The target array is read with the same array reader counterpart used by
	/// CallRpcCCTVUpdateTargets to write it.
	/// </summary>
	protected static void InvokeRpcRpcCCTVUpdateTargets(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCCTVUpdateTargets called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcCCTVUpdateTargets(reader.ReadPackedUInt32(), Unity.GeneratedNetworkCode._ReadArrayUInt32_None(reader));
	}

	protected static void InvokeRpcRpcSyncCompoundBonusFlag(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSyncCompoundBonusFlag called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcSyncCompoundBonusFlag((ProgressionManager.BonusType)reader.ReadInt32(), (District)reader.ReadInt32(), (Compound.CompoundType)reader.ReadInt32(), reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcCreateCustomPing(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcCreateCustomPing called on server.");
			return;
		}
		((NetworkGameManager)obj).RpcCreateCustomPing(reader.ReadVector3());
	}

	/// <summary>
	/// Server-only sender; builds a message with two header shorts, the RPC id, this object's netId
	/// and then the arguments, in the order the matching Invoke method reads them.
	/// </summary>
	public void CallRpcSetRelayBeaconState(bool a, uint suid)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetRelayBeaconState called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetRelayBeaconState);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(a);
		networkWriter.WritePackedUInt32(suid);
		SendRPCInternal(networkWriter, 0, "RpcSetRelayBeaconState");
	}

	public void CallRpcSetPoisonValveState(bool turnLeftOn, bool sound, uint suid)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetPoisonValveState called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetPoisonValveState);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(turnLeftOn);
		networkWriter.Write(sound);
		networkWriter.WritePackedUInt32(suid);
		SendRPCInternal(networkWriter, 0, "RpcSetPoisonValveState");
	}

	public void CallRpcCCTVSetState(uint cameraID, CctvCamera.CCTVState s)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcCCTVSetState called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcCCTVSetState);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32(cameraID);
		networkWriter.Write((int)s);
		SendRPCInternal(networkWriter, 0, "RpcCCTVSetState");
	}

	public void CallRpcPlayAlarmSound(Vector3 pos)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcPlayAlarmSound called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcPlayAlarmSound);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(pos);
		SendRPCInternal(networkWriter, 0, "RpcPlayAlarmSound");
	}

	public void CallRpcSetHardwireableState(uint hardwireableID, bool hardwired)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetHardwireableState called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetHardwireableState);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32(hardwireableID);
		networkWriter.Write(hardwired);
		SendRPCInternal(networkWriter, 0, "RpcSetHardwireableState");
	}

	public void CallRpcSetHackableState(uint hackableID, Hackable.HackableState hackedState)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetHackableState called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetHackableState);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32(hackableID);
		networkWriter.Write((int)hackedState);
		SendRPCInternal(networkWriter, 0, "RpcSetHackableState");
	}

	public void CallRpcCCTVUpdateTargets(uint cameraID, uint[] targets)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcCCTVUpdateTargets called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcCCTVUpdateTargets);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32(cameraID);
		Unity.GeneratedNetworkCode._WriteArrayUInt32_None(networkWriter, targets);
		SendRPCInternal(networkWriter, 0, "RpcCCTVUpdateTargets");
	}

	public void CallRpcSyncCompoundBonusFlag(ProgressionManager.BonusType b, District d, Compound.CompoundType c, bool val)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSyncCompoundBonusFlag called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSyncCompoundBonusFlag);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write((int)b);
		networkWriter.Write((int)d);
		networkWriter.Write((int)c);
		networkWriter.Write(val);
		SendRPCInternal(networkWriter, 0, "RpcSyncCompoundBonusFlag");
	}

	public void CallRpcCreateCustomPing(Vector3 pos)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcCreateCustomPing called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcCreateCustomPing);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(pos);
		SendRPCInternal(networkWriter, 0, "RpcCreateCustomPing");
	}

	/// <summary>
	/// With forceAll, every field is written in a fixed order that OnDeserialize's initial-state
	/// branch reads back. Otherwise the dirty mask is written once before the first changed field,
	/// then each dirty field in bit order; for bits 2 and 16 set, the mask 18 is followed by
	/// m_GameTime and then the packed m_Flags.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		if (forceAll)
		{
			writer.Write(m_TimeScale);
			writer.Write(m_GameTime);
			writer.Write(m_LogoName);
			writer.Write(m_UserColor);
			writer.WritePackedUInt32((uint)m_Flags);
			writer.WritePackedUInt32((uint)m_GlobalBonusFlags);
			SyncListInt.WriteInstance(writer, m_DistrictBonusFlags);
			SyncListInt.WriteInstance(writer, m_FactionBonusFlags);
			writer.WritePackedUInt64(m_SteamLobbyId);
			return true;
		}
		bool flag = false;
		if ((syncVarDirtyBits & 1u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.Write(m_TimeScale);
		}
		if ((syncVarDirtyBits & 2u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.Write(m_GameTime);
		}
		if ((syncVarDirtyBits & 4u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.Write(m_LogoName);
		}
		if ((syncVarDirtyBits & 8u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.Write(m_UserColor);
		}
		if ((syncVarDirtyBits & 16u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.WritePackedUInt32((uint)m_Flags);
		}
		if ((syncVarDirtyBits & 32u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.WritePackedUInt32((uint)m_GlobalBonusFlags);
		}
		if ((syncVarDirtyBits & 64u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			SyncListInt.WriteInstance(writer, m_DistrictBonusFlags);
		}
		if ((syncVarDirtyBits & 128u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			SyncListInt.WriteInstance(writer, m_FactionBonusFlags);
		}
		if ((syncVarDirtyBits & 256u) != 0)
		{
			if (!flag)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.WritePackedUInt64(m_SteamLobbyId);
		}
		// With nothing dirty, the mask (zero) is still written so the reader always finds one, and
		// false reports that no field changed.
		if (!flag)
		{
			writer.WritePackedUInt32(syncVarDirtyBits);
		}
		return flag;
	}
	/// <summary>
	/// The initial-state branch assigns fields directly without running hooks; later updates read
	/// the mask and pass each changed value through its hook, except m_Flags and the two lists,
	/// which are assigned or read in place.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			m_TimeScale = reader.ReadSingle();
			m_GameTime = reader.ReadSingle();
			m_LogoName = reader.ReadString();
			m_UserColor = reader.ReadColor();
			m_Flags = (int)reader.ReadPackedUInt32();
			m_GlobalBonusFlags = (int)reader.ReadPackedUInt32();
			SyncListInt.ReadReference(reader, m_DistrictBonusFlags);
			SyncListInt.ReadReference(reader, m_FactionBonusFlags);
			m_SteamLobbyId = reader.ReadPackedUInt64();
			return;
		}
		// Bits are tested in the same order OnSerialize wrote them; reading out of order would
		// misalign every value after it.
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			OnTimeScaleChanged(reader.ReadSingle());
		}
		if ((num & 2) != 0)
		{
			OnGameTimeChanged(reader.ReadSingle());
		}
		if ((num & 4) != 0)
		{
			OnLogoNameChanged(reader.ReadString());
		}
		if ((num & 8) != 0)
		{
			OnUserColorChanged(reader.ReadColor());
		}
		if ((num & 16) != 0)
		{
			m_Flags = (int)reader.ReadPackedUInt32();
		}
		if ((num & 32) != 0)
		{
			OnSyncGlobalBonusFlags((int)reader.ReadPackedUInt32());
		}
		if ((num & 64) != 0)
		{
			SyncListInt.ReadReference(reader, m_DistrictBonusFlags);
		}
		if ((num & 128) != 0)
		{
			SyncListInt.ReadReference(reader, m_FactionBonusFlags);
		}
		if ((num & 256) != 0)
		{
			OnSteamLobbyChanged(reader.ReadPackedUInt64());
		}
	}
}
