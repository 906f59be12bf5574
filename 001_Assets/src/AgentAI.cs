/*
 * Controls the player-owned agents, one per class, on top of the shared AI entity. It keeps a
 * static slot per class that the rest of the game reads through GetAgent and GetAgents, and it
 * runs death and respawn. On death an agent records a money cost and an XP cost; Update decays the
 * first and grows the second, and paying (RespawnWithCost or SkyDropWithCost) or a regenerate
 * clears them. Respawning never revives a body: RespawnAt spawns a fresh agent through Spawn,
 * PostSpawnSetup lets it inherit abilities, items, clone and appearance from the old one, and the
 * old one is despawned. Clone id and appearance choices are networked sync vars, written by
 * OnSerialize and read by OnDeserialize in one fixed order, and remote clients wait for them
 * before running PostSpawnSetup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Each agent claims its class slot in Awake and again in PostSpawnSetup, so the newest instance of
/// a class is the one GetAgent returns.
/// </summary>
public class AgentAI : AIEntity
{
	/// <summary>
	/// Integer values 0 to 3 double as spawn point indices and mask values. NONE is filtered out of
	/// AgentClasses and maps to no agent, selection key or wardrobe.
	/// </summary>
	public enum AgentClass : int
	{
		Soldier = 0,
		Support,
		Assassin,
		Hacker,
		NONE
	}

	/// <summary>
	/// Money respawn cost bounds; GetFullRespawnCost interpolates between them by game progression
	/// before adding skill and item penalties.
	/// </summary>
	private const float m_RespawnCostMin = 200f;
	private const float m_RespawnCostMax = 1600f;
	/// <summary>
	/// Same order in which GetAgents returns agents, which puts Hacker before Assassin, unlike the
	/// enum order.
	/// </summary>
	static public readonly AgentClass[] MpAgentSpawnOrder = new AgentClass[]
	{
		AgentClass.Soldier,
		AgentClass.Support,
		AgentClass.Hacker,
		AgentClass.Assassin
	};

	/// <summary>
	/// Three of the four classes, with Assassin left out.
	/// </summary>
	static public readonly AgentClass[] SkipTuteAgents = new AgentClass[]
	{
		AgentClass.Soldier,
		AgentClass.Support,
		AgentClass.Hacker,
	};

	/// <summary>
	/// Rate at which a dead agent's money respawn cost falls in Update; a cost of 200 reaches zero
	/// after about 5.9 seconds.
	/// </summary>
	public const float m_RespawnCostReducedPersecond = 34f;

	public Sprite m_TrackerIconSprite;

	/// <summary>
	/// One slot per class, filled by SetAgentClassPointer; a respawn overwrites the slot with the
	/// replacement agent.
	/// </summary>
	static AgentAI m_AgentHacker;
	static AgentAI m_AgentSoldier;
	static AgentAI m_AgentAssassin;
	static AgentAI m_AgentSupport;
	/// <summary>
	/// Built from the integer value of every class except NONE.
	/// </summary>
	public static readonly int AllAgentsMask = Utils.GenerateMask(AgentAI.AgentClasses.Select(_ac => (int)_ac).ToArray());
		
	/// <summary>
	/// Raised by SetAgentClassPointer with the class whose slot was just written, after the slot is
	/// updated.
	/// </summary>
	protected static System.Action<AgentAI.AgentClass> m_AgentAIChanged;

	/// <summary>
	/// Shared across all agents; Death stamps it with Time.time.
	/// </summary>
	public static float m_LastTimeAnAgentDied = 0f;

	/// <summary>
	/// Zero means the shared agent squad has not been created yet; the first Awake creates it, and
	/// every agent, fresh or restored from a save, joins that squad.
	/// </summary>
	public static int ms_AgentSquadID = 0;

	/// <summary>
	/// Ids for the two client RPCs. The static constructor registers handlers under them and the
	/// CallRpc methods write them, so the sender and the receiver stay matched.
	/// </summary>
	static int kRpcRpcSetRespawnCost;
	static int kRpcRpcInitialSpawn;

	//Needed so we can get multi agent prefabs from net manager
	public int m_MyPrefabIndex;

	// num is number of agent. Soldier = 1, Support = 2
	int num;

	/// <summary>
	/// Yaw in degrees; any nonzero value drives the aim blend and draws a debug aim line in Update.
	/// </summary>
	public float m_OverrideAim = 0f;

	/// <summary>
	/// Money still owed to respawn. It is set to the full cost on death, decays while dead, and is
	/// zeroed by a regenerate or a respawn.
	/// </summary>
	float m_CurrentRespawnCost = 0f;
	/// <summary>
	/// Denominator for GetRespawnTimePct. It starts at 1, and Death never lets it drop to zero or
	/// below, so the division stays defined.
	/// </summary>
	float m_CurrentFullRespawnCost = 1f;

    /// <summary>
    /// XP deducted when paying to respawn or sky drop; it grows while dead and is cleared on death,
    /// regenerate and respawn.
    /// </summary>
    float m_CurrentXPRespawnCost = 0f;

	/// <summary>
	/// Base sky drop surcharge, scaled by a progression bonus in GetCurrentSkyDropCost.
	/// </summary>
	float m_SkyDropCost = 500f;

    /// <summary>
    /// Bounds for the per-second growth of the XP cost, interpolated by progression in Update.
    /// </summary>
    float m_XPRespawnCostMin = 2f;
    float m_XPRespawnCostMax = 11f;

    /// <summary>
    /// Duration and strength of the modifier that MSG_Regenerate applies after a revive.
    /// </summary>
    float m_ReviveFallDebuffTime = 90f;
    float m_ReviveFallDebuff = 1.6f;

	/// <summary>
	/// Minus one means no cloneable has been chosen yet. The hook runs on clients when a value
	/// arrives, so listeners of NextCloneableIdChanged are notified.
	/// </summary>
	[SyncVar(hook = "OnNextCloneableIdChanged")]
	int m_NextCloneableId = -1;
	/// <summary>
	/// Cloneable the current body was built from; comparing it with NextCloneableId decides whether
	/// a respawn degrades the clone.
	/// </summary>
	int m_CurrentCloneableId = -1;

	/// <summary>
	/// Weapon index carried across an immediate respawn; SetDefaultStateOfWeapon uses it once on
	/// the server and then resets it to -1.
	/// </summary>
	int m_DesiredWeapon = -1;

	/// <summary>
	/// Fallback respawn position taken in Start, used by Respawn when no beacon spawn point exists.
	/// </summary>
	Vector3 m_RespawnPos;

	bool m_LookedForShroud = false;

	//Used to determine if this AI has respawned before
	public bool m_DidRespawn;

	//Used to find the respawn point
	RelayBeaconConnection m_RelayBeaconConnection;

	public Transform m_AssassinSword;

	/// <summary>
	/// Item snapshot taken on death or before an immediate respawn. The replacement agent's
	/// PostSpawnSetup restores from it on the server and then clears it.
	/// </summary>
	Items.SaveItems m_PrevItems;

	/// <summary>
	/// Appearance choices that PostSpawnCloneProcessing applies on the next spawn; they are synced
	/// so clients build the same body.
	/// </summary>
	[SyncVar]	WardrobeManager.WardrobeType m_NextWardrobeType;
	[SyncVar]	WardrobeManager.AccessoryOptions m_NextAccessoryOptions;

	public AgentClass m_Class;
	/// <summary>
	/// Added to the base speed adjust only while a backer outfit is worn, with the sum clamped to
	/// the range 0 to 1.
	/// </summary>
	[Range(-0.5f, 0.5f)]
	public float m_BackerSkinSpeedAdjust;

	/// <summary>
	/// Set by SkyDrop and cleared by RespawnAt and PostSpawnSetup; read by IsDoingSkyDrop.
	/// </summary>
	bool m_DoingSkyDrop = false;

	[SyncVar] int m_NextClothingPalette = -1;

	public bool m_Joypad = false;

	/// <summary>
	/// Registers the RPC handlers once per type, so incoming RPC ids route to the Invoke methods
	/// below.
	/// </summary>
	static AgentAI()
	{
		kRpcRpcSetRespawnCost = -748956650;
		NetworkBehaviour.RegisterRpcDelegate(typeof(AgentAI), kRpcRpcSetRespawnCost, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetRespawnCost));
		kRpcRpcInitialSpawn = -2008225766;
		NetworkBehaviour.RegisterRpcDelegate(typeof(AgentAI), kRpcRpcInitialSpawn, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcInitialSpawn));
		NetworkCRC.RegisterBehaviour("AgentAI", 0);
	}

	public static System.Action<AgentAI.AgentClass> AgentAIChanged
	{
		get { return m_AgentAIChanged; }
		set { m_AgentAIChanged = value; }
	}

	/// <summary>
	/// Raised by OnNextCloneableIdChanged whenever the synced clone id is set through the hook.
	/// </summary>
	public System.Action NextCloneableIdChanged { get; set; }

	/// <summary>
	/// Fetched from the clone manager on every read and copied into a new list, so adding or
	/// removing entries in the returned list does not change the manager's list.
	/// </summary>
	public List<ModifierData5L> CloneModifiers
	{
		get
		{
			return CloneManager.Get().GetAgentCloneModifiers(m_Class).Select(cm => (ModifierData5L)cm).ToList();
		}
	}

	/// <summary>
	/// The setters of these clone and appearance properties go through the Network-prefixed
	/// properties, which mark the change dirty for syncing.
	/// </summary>
	public int NextClothingPalette
	{
		get { return m_NextClothingPalette; }
		set { Networkm_NextClothingPalette = value; }
	}

	public int NextCloneableId
	{
		get { return m_NextCloneableId; }
		set { Networkm_NextCloneableId = value; }
	}

	public int CurrentCloneableId
	{
		get { return m_CurrentCloneableId; }
	}

	public WardrobeManager.WardrobeType NextWardrobeType
	{
		get { return m_NextWardrobeType; }
		set { Networkm_NextWardrobeType = value; }
	}

	public WardrobeManager.AccessoryOptions NextAccessoryOptions
	{
		get { return m_NextAccessoryOptions; }
		set { Networkm_NextAccessoryOptions = value; }
	}

	/// <summary>
	/// Zero-based and equal to the class index, because Awake sets num to the class plus one.
	/// </summary>
	public int GetAgentID()
	{
		return num - 1;
	}

	/// <summary>
	/// Restores respawn state, clone choice and appearance before the base restore. Afterwards the
	/// agent rejoins the shared squad and refreshes its icon and x-ray colour.
	/// </summary>
	public override void FromSave(SaveComponentBase _saved)
	{
		// The save must be a SaveStateAgentAI; any other type makes the cast yield null.
		var saved = _saved as SaveStateAgentAI;

		m_DidRespawn = saved.m_DidRespawn;
		m_CurrentRespawnCost = saved.m_CurrentRespawnCost;
		m_CurrentFullRespawnCost = saved.m_CurrentFullRespawnCost;

		NextCloneableId = saved.m_NextCloneableId;
		NextClothingPalette = saved.m_NextClothingPalette;
		CloneManager.Get().SetAgentCloneModifiers(saved.m_ClonedModifiers, m_Class);

		Networkm_NextWardrobeType = saved.m_WardrobeType;
		Networkm_NextAccessoryOptions = saved.m_NextAccessoryOptions;

		// A saved wardrobe type that is not an agent type falls back to the type the wardrobe
		// currently has.
		if (!WardrobeManager.AgentWardrobeType(m_NextWardrobeType))
		{
			Networkm_NextWardrobeType = m_Wardrobe.m_WardrobeType;
		}

		base.FromSave(saved);

		// Set after the base restore, pointing the agent at the shared agent squad.
		m_SquadID = ms_AgentSquadID;
		SquadManager.Get().AddSquadMember(ms_AgentSquadID, m_UID);

		UpdateIcon();
		UpdateXrayColor();

	}

	public override SaveComponentBase CreateSave()
	{
		SaveStateAIEntity saved = new SaveStateAgentAI(this);
		return saved;
	}

	/// <summary>
	/// Client-side setup, since the server already ran PostSpawnSetup inside Spawn. A remote client
	/// first waits a frame, then for user configuration, a synced clone id and initialized skills,
	/// because PostSpawnCloneProcessing cannot pick a clone id on a remote client and aborts on -1.
	/// </summary>
	System.Collections.IEnumerator OnStartClientRoutine()
	{
		// On the server the spawn command already spawned the entity. On the client the base entity is going to call into clientspawn
		// But we don't want to client spawn this yet because the AgentAI wants it's OnStartClient called first because of the NetIds that reference it.
		if (!base.isServer)
		{
			yield return new WaitForEndOfFrame();

			if (SrNetworkManager.RemoteClient)
			{
				if (!NetworkGameManager.UserConfigurationReady)
				{
					Debug.Log("Agent ai is waiting for NetworkGameManager.UserConfigurationReady.");
					yield return this.WaitUntilTrue(() => NetworkGameManager.UserConfigurationReady);
				}

				if (NextCloneableId == -1)
				{
					Debug.Log("Agent ai is waiting for NextCloneableId");
					yield return this.WaitUntilTrue(() => NextCloneableId != -1);
				}

				if (!SkillManager.Initialized)
				{
					Debug.Log("Agent ai is waiting for SkillManager to be initialized");
					yield return this.WaitUntilTrue(() => SkillManager.Initialized);
				}
			}

			PostSpawnSetup();
		}
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
		StartCoroutine(OnStartClientRoutine());
	}

	/// <summary>
	/// Replaces the base routine: it waits for skills and one frame, then adopts the networked
	/// random fail value.
	/// </summary>
	protected override System.Collections.IEnumerator ClientSpawnRoutine()
	{
		yield return this.WaitUntilTrue(() => SkillManager.Initialized);
		yield return new WaitForEndOfFrame();

		m_RandomFailValue = m_RandomFailValueNet;
		LogClientSpawn();
	}

	/// <summary>
	/// Does not call the base; it only reassigns skills for this agent's class.
	/// </summary>
	public override void OnStartServer()
	{
		Manager.GetSkillManager().ReassignSkills(GetClass());
	}

	public override void OnDisable()
	{
		base.OnDisable();

		// The camera is left alone while the application is quitting.
		if( ! Manager.ApplicationQuitting )
		{
			sCamera cam = Manager.GetCamera();
			cam.RemoveFollow(transform);
		}
	}

	protected override IGamePlayer GetController()
	{
		return Manager.GetNetworkManager().PlayerManager.GetController(GetClass());
	}

	/// <summary>
	/// Each class gets its normal wardrobe, plus its backer variant when backer skins are
	/// available; NONE yields an empty array.
	/// </summary>
	public static WardrobeManager.WardrobeType[] AvailableWardrobeTypes(AgentAI.AgentClass agentClass)
	{
		bool hasBackerSkins = Manager.ptr.BackerSkinsAvailable();

		switch (agentClass)
		{
			case AgentAI.AgentClass.Soldier:
				return hasBackerSkins
					? new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentSoldier, WardrobeManager.WardrobeType.AgentSoldierBacker }
					: new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentSoldier };
			case AgentAI.AgentClass.Support:
				return hasBackerSkins
					? new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentSupport, WardrobeManager.WardrobeType.AgentSupportBacker }
					: new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentSupport };
			case AgentAI.AgentClass.Assassin:
				return hasBackerSkins
					? new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentAssassin, WardrobeManager.WardrobeType.AgentAssassinBacker }
					: new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentAssassin };
			case AgentAI.AgentClass.Hacker:
				return hasBackerSkins
					? new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentHacker, WardrobeManager.WardrobeType.AgentHackerBacker }
					: new WardrobeManager.WardrobeType[] { WardrobeManager.WardrobeType.AgentHacker };
			default:
				return new WardrobeManager.WardrobeType[] { };
		}
	}

	/// <summary>
	/// Agents whose position the camera reports as visible, in GetAgents order.
	/// </summary>
	public static AgentAI[] GetAllOnScreen()
	{
		return GetAgents()
			.Where(agentAi => sCamera.Visible(agentAi.GetPosition()))
			.ToArray();
	}
		
	/// <summary>
	/// Revives any dead or downed agent first, then hands every class to the local player.
	/// </summary>
	public static void PrepareAllForOutro()
	{
		foreach (var ac in AgentClasses)
		{
			PrepareForOutro(ac);
			Manager.GetNetworkPlayerManager().SetOwner(ac, Manager.GetNetworkPlayerManager().GetLocalPlayer());
		}
	}

	/// <summary>
	/// Respawn replaces the agent object, so the slot is read again to reach the new instance
	/// before preparing it. A class with no agent is skipped.
	/// </summary>
	static void PrepareForOutro(AgentClass _agentClass)
	{
		var agent = GetAgent(_agentClass);

		if (agent)
		{
			if (agent.m_Dead || agent.IsDowned)
			{
				agent.Respawn();
				agent = GetAgent(_agentClass);
			}

			agent.PrepareForOutro();
		}
	}

	/// <summary>
	/// Server-side outro setup: the agent becomes invulnerable, WantedTotal is set to 4, a weapon
	/// is drawn with infinite ammo, non-passive abilities are cancelled and the selectable is made
	/// not controllable.
	/// </summary>
	[Server]
	void PrepareForOutro()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void AgentAI::PrepareForOutro()' called on client");
			return;
		}

		m_Health.Invulnerable = true;

		WantedTotal = 4f;

		if (!HasWeaponOut())
		{
			GetWeaponOut(true);
		}

		SetTrackerDirty();

		Weapon weapon = m_Weapons.GetWeapon();

		if (weapon != null)
		{
			weapon.InfiniteAmmo = true;
		}

		m_Abilities.CancelAllNONPassiveAbilities();
		m_Selectable.SetNotControllableButDontChangeIC();
	}

	public string AgentClassName()
	{
		return AgentClassName(GetClass());
	}

	public static string AgentClassName(AgentAI.AgentClass agentClass)
	{
		return TextManager.GenericFiltering(TextManager.GetLoc(AgentClassToken(agentClass)));	
	}

	/// <summary>
	/// Localization key built from the enum name, for example AGENT_Soldier.
	/// </summary>
	public static string AgentClassToken(AgentAI.AgentClass agentClass)
	{
		return "AGENT_" + agentClass;
	}

	public static string AgentClassName(AgentAI a)
	{
		return AgentClassName(a.GetClass());
	}

	/// <summary>
	/// NONE and any other value return null, as does a class whose agent is not registered yet.
	/// </summary>
	public static AgentAI GetAgent(AgentClass c)
	{
		switch (c)
		{
			case AgentClass.Hacker:		return m_AgentHacker;
			case AgentClass.Soldier:	return m_AgentSoldier;
			case AgentClass.Support:	return m_AgentSupport;
			case AgentClass.Assassin:	return m_AgentAssassin;
		}
		return null;
	}

	/// <summary>
	/// Fixed order Soldier, Support, Hacker, Assassin, skipping empty slots. Unity's null
	/// comparison also skips destroyed agents.
	/// </summary>
	public static List<AgentAI> GetAgents()
	{
		List<AgentAI> agents = new List<AgentAI>();
		if( m_AgentSoldier != null )
		{
			agents.Add(m_AgentSoldier);
		}
		if( m_AgentSupport != null )
		{
			agents.Add(m_AgentSupport);
		}
		if( m_AgentHacker != null )
		{
			agents.Add(m_AgentHacker);
		}

		if( m_AgentAssassin != null )
		{
			agents.Add(m_AgentAssassin);
		}

		return agents;
	}

	/// <summary>
	/// True only if every registered agent and the hijacked entities report ready; with no agents
	/// the result rests on the hijacked check alone.
	/// </summary>
	public static bool AgentsGoodToSave()
	{
		List<AgentAI> agents = GetAgents();
		foreach( AgentAI a in agents )
		{
			if (!a.GoodToSave())
			{
				return false;
			}
		}

		if (!Manager.GetAIWorld().HijackedEntitiesGoodToSave())
		{
			return false;
		}
		return true;
	}

	public AgentClass GetClass()
	{
		return m_Class;
	}

	public int GetClassIndex()
	{
		return (int)m_Class;
	}

	public KeyCode GetSelectionKey()
	{
		return GetSelectionKey(m_Class);
	}

	/// <summary>
	/// Number keys follow the GetAgents order, so Hacker is 3 and Assassin is 4; NONE gets
	/// KeyCode.None.
	/// </summary>
	public static KeyCode GetSelectionKey(AgentAI.AgentClass agentClass)
	{
		KeyCode code = KeyCode.None;
		switch (agentClass)
		{
			case AgentAI.AgentClass.Soldier:
				code = KeyCode.Alpha1;
				break;
			case AgentAI.AgentClass.Support:
				code = KeyCode.Alpha2;
				break;
			case AgentAI.AgentClass.Hacker:
				code = KeyCode.Alpha3;
				break;
			case AgentAI.AgentClass.Assassin:
				code = KeyCode.Alpha4;
				break;
		}
		return code;
	}

	public int GetNumber()
	{
		return num;
	}

	/// <summary>
	/// Outside multiplayer every agent counts as local. In multiplayer the agent must be
	/// controllable and controlled by the local player.
	/// </summary>
	public override bool IsLocallyControlled()
	{
		if (!Manager.GetNetworkManager().IsMultiplayerActive())
		{
			return true;
		}

		return m_IsControllable &&
			Manager.LocalPlayer != null &&
			Manager.LocalPlayer.IsController(GetClass());
	}

	//--------------------------------------------------------------------------

	//Init important variable, pretty simple.
	public void Awake()
	{
		base.Awake();

		m_RelayBeaconConnection = GetComponent<RelayBeaconConnection>();

		// Starts from the wardrobe's default palette. PostSpawnCloneProcessing later copies the
		// old agent's choice over it on a respawn.
		NextClothingPalette = Manager.GetWardrobeManager().GetColorPaletteIndex(m_Wardrobe.DefaultColorPaletteName);

		Log( " Awake called+" + this );
		num = (int)m_Class+1;

		if ( ms_AgentSquadID == 0 )
		{
			ms_AgentSquadID = SquadManager.Get().CreateNewSquad(m_Group, false);
			Debug.Log(" Create Agent squad " + ms_AgentSquadID );
		}

		SquadManager.Get().AddSquadMember(ms_AgentSquadID, m_UID);
		m_SquadID = ms_AgentSquadID;
		m_DebugImportance = 1;

		// Default appearance choices come from the prefab's wardrobe; a save or the replaced agent
		// overrides them later.
		Networkm_NextWardrobeType = m_Wardrobe.m_WardrobeType;
		Networkm_NextAccessoryOptions = WardrobeManager.AccessoryOptions.Default;

		//as we respawn automatically, if it is saved it will try and then respawn, causing weird bugs.
		m_Weapons.SaveWeaponState = false;
		// Registers this instance right away, so GetAgent works before PostSpawnSetup runs.
		SetAgentClassPointer(this);
	}

	protected override void SetWalkableNavLayers()
	{
		// Agents cannot path across the ZipLine or WonkaDoorLocked nav layers, whatever the base
		// allows.
		base.SetWalkableNavLayers();
		m_Locomotion.RemoveWalkableLayer(NavMeshLayers.ZipLine);
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.WonkaDoorLocked);
	}

	/// <summary>
	/// Sends the server's current money and XP respawn costs, so a client that joins sees the same
	/// values.
	/// </summary>
	[Server]
	public override void SyncDeathAtJoin()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void AgentAI::SyncDeathAtJoin()' called on client");
			return;
		}

		base.SyncDeathAtJoin();

		CallRpcSetRespawnCost(m_CurrentRespawnCost, m_CurrentXPRespawnCost);
	}

	[ClientRpc]
	void RpcSetRespawnCost(float _currentRespawnCost, float _currentXPRespawnCost)
	{
		// The host already holds these values, so only pure clients copy them.
		if (!isServer)
		{
			m_CurrentRespawnCost = _currentRespawnCost;
			m_CurrentXPRespawnCost = _currentXPRespawnCost;
		}
	}

	/// <summary>
	/// Bookkeeping runs before the base death. On the server, carried prototypes are removed and
	/// announced, the remaining items are snapshotted for the replacement agent, and Ironman mode
	/// resets the class's skills. The respawn cost comes from GetFullRespawnCost, for example 900
	/// at progression 0.5 with no penalties, and it also becomes the full cost used for progress.
	/// </summary>
	public override void Death( float val)
	{
		InputControl input = Manager.GetInputControl();
		input.m_AgentDeaths++;

		Log( " Agent death" );
			
		if (isServer)
		{
			var lostPrototypes = m_Items.RemovePrototypes();

			foreach (int prototype in lostPrototypes)
			{
				Manager.GetUIManager().GetEventPopUpUi().AddActionMessage(string.Format(TextManager.GetLoc("WARNING_PROTOTYPE_LOST"), Manager.GetItemManager().GetItemData(prototype).m_LocName));
			}

			SaveItems();

			if (Manager.IronmanMode)
			{
				Manager.GetSkillManager().ResetAgentSkills(m_Class);
			}
		}

		m_LastTimeAnAgentDied = Time.time;

		sCamera cam = Manager.GetCamera();
		cam.RemoveFollow(transform);

		m_CurrentRespawnCost = GetFullRespawnCost();

		m_CurrentXPRespawnCost = 0f;

		m_CurrentFullRespawnCost = m_CurrentRespawnCost;

		// Keeps GetRespawnTimePct from dividing by zero when penalties bring the cost to zero or
		// below.
		if (m_CurrentFullRespawnCost <= 0.0f)
			m_CurrentFullRespawnCost = 1.0f;

		base.Death(val);

		// Clears the input block that SkyDrop sets, after the base death has run.
		m_IgnoreInput = false;
		if (DebugOptions.ms_DebugEnabled)
		{
			Log("Agent Death:Clear ignoreinput");
		}

		m_UID.UpdateInputActions();

		SetTrackerDirty();
	}

	void SaveItems()
	{
		m_PrevItems = (Items.SaveItems)m_Items.CreateSave();
	}

	/// <summary>
	/// A revive keeps the same object, clears both costs, and adds a ReviveFallAmountModifier of
	/// 1.6 for 90 seconds.
	/// </summary>
	public void MSG_Regenerate(float val)
	{
		base.MSG_Regenerate( val );

		m_CurrentRespawnCost = 0.0f;
		m_CurrentXPRespawnCost = 0f;

		m_Modifiers.AddModifier(ModifierType.ReviveFallAmountModifier, m_ReviveFallDebuff, m_ReviveFallDebuffTime);
	}

	/// <summary>
	/// Replaces this agent with a fresh one at the given pose and returns the new UID id. This
	/// instance is flagged as respawned, so later Respawn calls return 0. It loses control and its
	/// costs, and it is handed to Spawn as the source of abilities, items and clone data. Spawn
	/// needs an active server.
	/// </summary>
	public uint RespawnAt(Vector3 _pos, Quaternion _rot=default(Quaternion), bool destroyNow = false, bool degrade = false)
	{
		m_DoingSkyDrop = false;
		m_IgnoreInput = false;
		if (DebugOptions.ms_DebugEnabled)
		{
			Log("Agent RespawnAt:Clear ignoreinput");
		}
		// Spawn a new agent to replace this one.
		m_DidRespawn = true;

		if (m_RelayBeaconConnection != null && !m_RelayBeaconConnection.IsGoodConnection())
		{
		}

		m_IsControllable = false;
		m_CurrentRespawnCost = 0.0f;
		m_CurrentXPRespawnCost = 0f;

		// Spawn the clone
		AgentAI a = Spawn( Manager.ptr.m_Agents[m_MyPrefabIndex].gameObject, _pos, _rot, this , degrade );

		// Only an immediate respawn keeps the held weapon; SetDefaultStateOfWeapon on the new
		// agent uses it.
		if (destroyNow)
		{
			a.m_DesiredWeapon = m_Weapons.GetCurrentWeaponIndex();
		}

		// Items are cleared after Spawn, because the new agent restores from the m_PrevItems
		// snapshot rather than from this inventory.
		m_Items.RemoveAll();

		// Destroy ourselves now, or in 25 seconds
		if (destroyNow)
		{
			RequestDespawn();
		}
		else
		{
			StartCoroutine(internalDespawnAfterDelay(25.0f));
		}

		return a.m_UID.GetID();
	}

	protected override void IsInDanagerChanged()
	{
		CallBackInDangerEvents();
	}

	/// <summary>
	/// Does nothing while the wardrobe is still building the body. The server picks the
	/// carried-over weapon once, or else the best weapon; clients use the base behaviour.
	/// </summary>
	public override void SetDefaultStateOfWeapon()
	{
		if (m_Wardrobe == null || m_Wardrobe.m_BuildingBody)
		{
			return;
		}

		if (isServer)
		{
			if (m_DesiredWeapon != -1)
			{
				SetWeapon(m_DesiredWeapon);
				m_DesiredWeapon = -1;
			}
			else
			{
				SetBestWeaponToToggleTo();
			}
		}
		else
		{
			base.SetDefaultStateOfWeapon();
		}
	}

	/// <summary>
	/// An agent without orders stands with an empty stack, so that a queued order starts at once (QueueCommand).
	/// </summary>
	protected override void AddBaseState()
	{
	}

	/// <summary>
	/// Agents never get infinite ammo by default; PrepareForOutro sets it on the weapon directly.
	/// </summary>
	protected override bool ShouldHaveInfiniteAmmo()
	{
		return false;
	}

	/// <summary>
	/// Brings a new or restored agent to life in a set order. Respawnable components other than
	/// Items go first, then the sky drop buff while the sky drop flag is still set, a
	/// damage-received multiplier of 0.25 for 5 seconds, clone and body setup, and finally control
	/// and the class slot. With oldAgentAi the agent inherits abilities and, on the server, the
	/// item snapshot, which must be in place before Items.Respawned runs. Returns the new UID id.
	/// </summary>
	public uint PostSpawnSetup( bool degrade = false, AgentAI oldAgentAi = null )
	{
		m_RandomFailValue = m_RandomFailValueNet;
		IRespawnable[] list = gameObject.GetInterfaces<IRespawnable>();

		foreach (IRespawnable r in list)
		{
			// Items is held back until its restore source has been set further down.
			if (r is Items)
				continue;

			r.Respawned(SrNetworkManager.RemoteClient);
		}

		// Needs the sky drop flag, so it runs before m_DoingSkyDrop is cleared below. The buff
		// lasts 20 seconds, with 1.15 accuracy, 1.25 damage and 0.33 damage received.
		if (IsDoingSkyDrop() && ProgressionManager.Get().HasGlobalBonus(ProgressionManager.BonusType.FREDDesignatorDropAgentBoost))
		{
			float duration = 20.0f;
			m_Modifiers.AddModifier(ModifierType.AccuracyModifier, 1.15f, duration);
			m_Modifiers.AddModifier(ModifierType.DamageMultiplier, 1.25f, duration);
			m_Modifiers.AddModifier(ModifierType.DamageRecievedMultiplier, 0.33f, duration);

			Effects effects = GetComponent<Effects>();
			effects.AddExternalEffects(EffectManager.EffectID.SkyDropBuff, transform, duration);
		}

		m_DoingSkyDrop = false;

		// Flag invulnerable to protect from falling spikes early.
		m_Modifiers.AddModifier(ModifierType.DamageRecievedMultiplier, 0.25f, 5.0f);

		m_Abilities.MSG_Regenerate(1.0f);

		PostSpawnCloneProcessing(degrade, oldAgentAi);

		m_IsControllable = true;
		SetAgentClassPointer(this);

		Manager.GetSkillManager().ReassignSkills(m_Class);

		if (oldAgentAi)
		{
			m_Abilities.TransferAbilities(oldAgentAi.m_Abilities);

			if (isServer && oldAgentAi.m_PrevItems != null)
			{
				m_Items.SetSaveFileToRestoreFrom(oldAgentAi.m_PrevItems);
				oldAgentAi.m_PrevItems = null;
			}
		}

		m_Items.Respawned(SrNetworkManager.RemoteClient);

		m_UID.UpdateInputActions();
		m_AIAbilities = AIAbilities.OnlyNearCover | AIAbilities.CanMelee | AIAbilities.HasSpeedAdjust;

		// Remote clients take the weapon and the active abilities from synced state instead of
		// choosing them.
		if (SrNetworkManager.RemoteClient)
		{
			SetWeapon(CurrentWeaponTypeSynced);
			SyncActiveAbilities();
		}

		return m_UID.GetID();
	}

	/// <summary>
	/// Inherits the old agent's clone id and appearance choices, or creates a cloneable from this
	/// prefab when no id is set, then builds the body. A remote client cannot create cloneables, so
	/// a missing id aborts with an error. Null wardrobe data also aborts, which skips the modifiers
	/// and the speed adjust.
	/// </summary>
	void PostSpawnCloneProcessing(bool degrade = false, AgentAI oldAgentAi = null)
	{
		NextCloneableId = oldAgentAi ? oldAgentAi.NextCloneableId : NextCloneableId;

		if (SrNetworkManager.RemoteClient && NextCloneableId == -1)
		{
			Debug.LogErrorFormat("Cannot resolve next clone id on client");
			return;
		}

		bool needNewCloneable = NextCloneableId == -1;

		if (needNewCloneable)
		{
			NextCloneableId = Manager.GetCloneManager().NewCloneableFromPrefab(this).Id;
		}

		// From here the body matches NextCloneableId. The two stay equal until something picks a
		// different next clone, which is what DegradeWhenRespawningAfterDeath checks.
		m_CurrentCloneableId = NextCloneableId;
		NextClothingPalette = oldAgentAi ? oldAgentAi.NextClothingPalette : NextClothingPalette;
		NextAccessoryOptions = oldAgentAi ? oldAgentAi.NextAccessoryOptions : NextAccessoryOptions;
		NextWardrobeType = oldAgentAi ? oldAgentAi.NextWardrobeType : NextWardrobeType;

		CloneableData cloneData = Manager.GetCloneManager().GetCloneableData(m_CurrentCloneableId);

		if (cloneData.WardrobeConfigurationData == null)
		{
			Debug.LogError(" null wardrobe data for " + name + " clonable data " + CloneManager.GetCloneName(cloneData));
			return;
		}

		var wackData = m_Wardrobe.GenerateBlendedBodyData(
			cloneData.Sex,
			cloneData.RandomSeed,
			NextClothingPalette,
			NextWardrobeType,
			cloneData.WardrobeType,
			NextAccessoryOptions,
			cloneData.WardrobeConfigurationData.m_DefaultColorPaletteName,
			cloneData.WardrobeConfigurationData.ItemOverrides);

		m_Wardrobe.SetBodyData(wackData, cloneData.Sex, cloneData.RandomSeed, NextWardrobeType);

		// Degradation is applied to the clone data only on the server, and only when the caller
		// asked for it.
		if (isServer)
		{
			if (degrade)
			{
				Manager.GetCloneManager().ApplyAndDegrade(cloneData, GetClass());
            }
		}

		// Adds this class's clone modifiers from the clone manager.
		m_Modifiers.AddModifiers(CloneModifiers.ToArray());

		// this needs to happen after wardrobe because of back skin speed adjustment.
		UpdateSpeedAdjust();
	}

	/// <summary>
	/// Example: a base of 0.8 with a backer adjust of 0.3 gives 1.1, which is clamped to 1; a
	/// negative adjust can lower the result, but not below 0.
	/// </summary>
	public override float GetSpeedAdjust()
	{
		if (m_Wardrobe.IsBackerOutfit())
		{
			return Mathf.Clamp01(base.GetSpeedAdjust() + m_BackerSkinSpeedAdjust);
		}

		return base.GetSpeedAdjust();
	}

	/// <summary>
	/// A NONE class writes no slot but still raises AgentAIChanged.
	/// </summary>
	void SetAgentClassPointer(AgentAI a)
	{
		if (a.m_Class == AgentClass.Hacker)
		{
			m_AgentHacker = a;
		}
		else if(a.m_Class == AgentClass.Soldier)
		{
			m_AgentSoldier = a;
		}
		else if( a.m_Class == AgentClass.Assassin )
		{
			m_AgentAssassin = a;
		}
		else if( a.m_Class == AgentClass.Support )
		{
			m_AgentSupport = a;
		}

		if (AgentAIChanged != null)
		{
			AgentAIChanged(a.m_Class);
		}
	}

	//--------------------------------------------------------------------------
	// Sky drop pod functions

	public SkyDropPod SkyDrop(Vector3 pos)
	{
		// Blocks input until RespawnAt or Death clears it. The drop point is snapped to the nav
		// mesh within 5 units and then to the floor. Only the server creates and network-spawns
		// the pod and links it to this agent; clients get null.
		m_DoingSkyDrop = true;
		m_IgnoreInput = true;
		if (DebugOptions.ms_DebugEnabled)
		{
			Log("skydrop:Set ignoreinput");
		}
		NavMeshHit hit;
		// 0xFFFF is the area mask, so any of the first 16 nav areas qualifies; if sampling fails,
		// the raw position is kept.
		if (NavMesh.SamplePosition(pos, out hit, 5.0f, 0xFFFF))
		{
			Vector3 safeFloorCheck = hit.position;
			if (GetFloorPos(ref safeFloorCheck))
				pos = safeFloorCheck;
			else
				Debug.LogError( "Sky Drop didnt find point on the nav mesh");
		}

		// The final floor check runs on either the snapped point or the raw point.
		if( ! GetFloorPos(ref pos))
			Debug.LogError( "Sky Drop didnt find the ground");

		if (isServer)
		{
			SkyDropPod pod = (Instantiate(Manager.GetSpawnManager().m_SkyDropPrefab.gameObject, pos, Quaternion.identity) as GameObject).GetComponent<SkyDropPod>();

			SrNetworkManager.Spawn(pod.gameObject);

			pod.SetAgent(this);

			return pod;
		}

		return null;
	}

	//--------------------------------------------------------------------------
	// Respawn methods

	protected bool DegradeWhenRespawningAfterDeath()
	{
		// True while the next clone is the one already worn, so a plain respawn degrades it;
		// choosing a different next clone avoids the degrade.
		return m_CurrentCloneableId == NextCloneableId;
	}

	/// <summary>
	/// Returns 0 without spawning if this agent has already been replaced. Otherwise it picks the
	/// class's spawn point at the respawn beacon, else the closest spawn point, else the position
	/// recorded in Start.
	/// </summary>
	public uint Respawn()
	{
		if (m_DidRespawn)
		{
			// Do not respawn again!
			return 0;
		}

		//determine the correct spawn point
		RelayBeaconManager.SetClosestActiveAsRespawnBeacon(this);
		Transform bestPoint = m_RelayBeaconConnection.GetRespawnBeaconSpawnPoint((int)m_Class) ?? m_RelayBeaconConnection.GetClosestSpawnPoint((int)m_Class);

		Vector3 pos;
		Quaternion rot;
		//return our spawn point
		if (bestPoint == null)
		{
			Debug.LogWarning("No Relay Beacon found. Should always have at least 1 active relay beacon");
			pos = m_RespawnPos;
			rot = default(Quaternion);
		}
		else
		{
			// Turns the old body to face the spawn point's forward direction.
			FaceDirectionInstant(bestPoint.forward, false);
			pos = bestPoint.position;
			rot = bestPoint.rotation;
		}

		// Not immediate, so the old body lingers and the held weapon is not kept.
		return RespawnAt(pos, rot, false, DegradeWhenRespawningAfterDeath());
	}

	/// <summary>
	/// Snapshots items now so the replacement restores the current inventory, then replaces the
	/// agent at once with the same pose, keeping the held weapon and with no degrade.
	/// </summary>
	public uint RespawnAtCurrentLocation()
	{
		if (m_DidRespawn)
		{
			// Do not respawn again!
			return 0;
		}

		SaveItems();
		return RespawnAt(transform.position, transform.rotation, true);
	}

	/// <summary>
	/// Pings the beacons first so range data is current; with no spawn point the agent does not
	/// move.
	/// </summary>
	public void TeleportToRelayBeacon()
	{
		//ping beacons to check for those in range
		m_RelayBeaconConnection.PingBeacons();

		//determine closest spawn point
		Transform bestPoint = m_RelayBeaconConnection.GetRespawnBeaconSpawnPoint((int)m_Class) ?? m_RelayBeaconConnection.GetClosestSpawnPoint((int)m_Class);
		if (bestPoint != null)
		{
			FaceDirectionInstant(bestPoint.forward, false);
			transform.position = bestPoint.position;
		}
	}

	//--------------------------------------------------------------------------

	void Start()
	{
		base.Start();

		// Records the fallback respawn position. Bravery is set very high, and trespassing is
		// checked every 0.1 seconds.
		m_RespawnPos = transform.position;

		m_AIAbilities = AIAbilities.OnlyNearCover | AIAbilities.CanMelee | AIAbilities.HasSpeedAdjust;

		m_Stats.m_Bravery = 9999.0f;

		m_TimeToWaitBetweenTresspassingChecks = 0.1f;

		// Anything other than a remote client marks the agent as scanned.
		if (!SrNetworkManager.RemoteClient )
		{
			HasBeenScanned = true;
		}
	}

	/// <summary>
	/// In joypad mode, messages with a type below FUNCTIONAL are treated as handled and dropped, so
	/// they do not reach the base handler.
	/// </summary>
	public override bool HandleMessage( Message _msg )
	{
		if( ( m_Locomotion as StateLocomotion).m_Joypad && _msg.m_Type < EventMessageType.FUNCTIONAL)
		{
			return true;
		}
		return base.HandleMessage(_msg);
	}

	protected override void Update()
	{
		// Dev-only toggle on J for the selected agent. The locomotion flag is the one
		// HandleMessage reads, and it is mirrored into m_Joypad for Update.
		if (Manager.m_DevModeEnabled && Input.GetKeyDown(KeyCode.J) && m_Selected )
		{
			(m_Locomotion as StateLocomotion).m_Joypad = !(m_Locomotion as StateLocomotion).m_Joypad;
			m_Joypad = (m_Locomotion as StateLocomotion).m_Joypad;
		}

		if (m_Joypad)
		{
			JoyPadInput();			
		}

		// Holding left shift draws the queued commands.
		if (Input.GetKey(KeyCode.LeftShift))
		{
			DrawCommands(true);
		}
		else
		{
			DrawCommands(false);
		}
		base.Update();

		// If this agent is dead - decay the % full-respawn cost
		if (m_Dead && m_CurrentRespawnCost > 0.0f)
		{
			// Example: a cost of 900 falls by 34 per second and reaches zero after about 26.5
			// seconds, where it is clamped.
			m_CurrentRespawnCost -= m_RespawnCostReducedPersecond * Time.deltaTime;
			if (m_CurrentRespawnCost < 0.0f)
			{
				m_CurrentRespawnCost = 0.0f;
			}

            SkillManager skillManager = Manager.GetSkillManager();
            // The XP cost grows only while the money cost is above zero, at 2 to 11 per second
            // depending on progression; at progression 0.5 the rate is 6.5 per second.
            m_CurrentXPRespawnCost += Time.deltaTime * Mathf.Lerp(m_XPRespawnCostMin, m_XPRespawnCostMax, ProgressionManager.progression);
		}

		if (DebugOptions.ms_DebugEnabled)
		{
			if( m_Selected ) 
				SetDebugTextPriority(1);
			else 
				SetDebugTextPriority(2);
		}

		if (!m_LookedForShroud)
		{
			m_LookedForShroud = true;
		}

		if( m_OverrideAim != 0 )
		{
			// The override yaw becomes a local direction (sin, cos), which is taken 10 units out
			// and converted to world space for a green debug line; a value of 90 points along the
			// local x axis.
			AddAnimBlend( m_APAim, m_OverrideAim, 0.00001f, 0 );
			Vector3 AimLine = new Vector3(Mathf.Sin(m_OverrideAim / 180 * Mathf.PI), 0, Mathf.Cos(m_OverrideAim / 180 * Mathf.PI));
			AimLine = transform.TransformPoint( AimLine * 10.0f );
			VelleZo.DrawLine( transform.position + Vector3.up, AimLine + Vector3.up, Color.green, DebugLineType.GunAim );
		}

		if( DebugOptions.ms_DebugEnabled )
		{
			if( DebugOptions.Get().m_ShowXP )
			{
				Manager.GetSkillManager().PrintXPDebug(m_Class);
			}
		}
	}

	/// <summary>
	/// When fire is held past half, the agent draws a weapon if it has none and shoots along its
	/// forward direction at the best damageable target within 30 units.
	/// </summary>
	private void JoyPadInput()
	{
		float hor = Input.GetAxis("Horizontal2");
		float ver = Input.GetAxis("Vertical2");

		Vector3 dir = new Vector3(hor, 0, ver);

		float fire = Input.GetAxis("Fire1");
		if (fire > 0.5f)
		{
			if (GetWeapon() == null)
			{
				GetWeaponOut(true);
			}

			dir = transform.forward;

			Vector3 pos = transform.position;

			List<UID> list = AIWorld.Get().FindGroup(AIWorld.m_DamageableGroupIDMask, pos, 30.0f);

			float best = -1;
			UID bestUID = null;

			foreach (var l in list)
			{
				Vector3 evalDir = l.transform.position - pos;

				float dist = evalDir.magnitude;

				evalDir.Normalize();

				float dot = Vector3.Dot(evalDir, dir);

				// Only targets within about 26 degrees of forward (dot above 0.9) qualify, and the
				// score favours near, centred ones. Example: a target 10 units dead ahead scores
				// 20, while one 5 units away at dot 0.95 scores 23.75 and wins.
				if (dot > 0.9f)
				{
					float score = (dot) * (30.0f - dist);

					if (score > best)
					{
						best = score;
						bestUID = l;
					}
				}
			}

			if (bestUID != null)
			{
				m_Stack.Push(new Shoot(transform, bestUID.transform, m_Weapons.GetWeapon(), true, 0.0f, 0.0f, 0, true, -1.0f), null);
			}
			else
			{
				// With no target, the agent fires at a point 20 units ahead.
				m_Stack.Push(new Shoot(transform, transform.position + dir * 20.0f, m_Weapons.GetWeapon(), true, 0.0f, 0.0f, 0, true, 0.0f, -1.0f), null);
			}
		}
	}

	//--------------------------------------------------------------------------
	// Used by UI to draw tracker squad icon

	public float GetRespawnTimePct()
	{
		// Share of the full cost still owed; 450 of 900 gives 0.5.
		return Mathf.Clamp01(m_CurrentRespawnCost / m_CurrentFullRespawnCost);
	}

	public int GetSignalStrength()
	{
		return 3;
	}

	public bool IsInRangeOfRelay()
	{
		return m_RelayBeaconConnection.IsInRange();
	}

	// Call this when moving the agent outside the beacon.
	public override void Teleport(Transform destTransform, bool _clearStack = false, bool _networked = true)
	{
		base.Teleport(destTransform, _clearStack, _networked);
		// Re-pings after moving, so beacon range reflects the new position.
		m_RelayBeaconConnection.PingBeacons();
	}

	public override Sprite GetTrackerIconSprite()
	{
		return m_TrackerIconSprite;
	}

	/// <summary>
	/// The tracker is hidden only while the agent is dead.
	/// </summary>
	public override bool ShouldTrackerBeVisible()
	{
		return !m_Dead;
	}

	public override bool ShowAndFadeTrackerOnMouseOver()
	{
		return false;
	}

	public override bool ShowAndFadeTrackerOnStatusChange()
	{
		return false;
	}

	public void SkillUpdated()
	{
		m_Health.UpdateCallbackStatus();
	}

	/// <summary>
	/// Picks in GetAgents order; localOnly limits the choice to agents this machine controls.
	/// </summary>
	public static AgentAI FirstAgentAi(
		bool localOnly = true)
	{
		if (localOnly)
		{
			return GetAgents()
				.FirstOrDefault(agentAi => agentAi.IsLocallyControlled());
		}
		else
		{
			return GetAgents().FirstOrDefault();
		}
	}

	public static AgentAI FirstSelectedAgentAi(
		bool localOnly = true)
	{
		if (localOnly)
		{
			return GetAgents()
				.FirstOrDefault(agentAi =>
					agentAi.IsLocallyControlled() &&
					agentAi.Selectable.IsSelected());
		}
		else
		{
			return GetAgents()
				.FirstOrDefault(agentAi => agentAi.Selectable.IsSelected());
		}

	}

	public float GetCurrentRespawnCost()
	{
		return m_CurrentRespawnCost;
	}

	public float GetFullRespawnCost()
	{
		// Progression maps the cost from 200 to 1600 before skill and item penalties are added;
		// progression 0.25 gives 550 before penalties.
		float respawnCost = Mathf.Lerp(m_RespawnCostMin, m_RespawnCostMax, ProgressionManager.progression);

		// Cost penalty comes after the progression scaling...
		respawnCost += m_Skills.GetRespawnCost();

        // Increases respawn cost for each prototype being carried by agent
        respawnCost += m_Items.GetRespawnCost();

		return respawnCost;
	}

    public float GetCurrentXPRespawnCost()
    {
        return m_CurrentXPRespawnCost;
    }

	/// <summary>
	/// Checks only the current money cost, not the XP cost.
	/// </summary>
	public bool CanRespawnWithCost()
	{
		return Manager.GetMoneyManager().CanAfford(GetCurrentRespawnCost());
	}

	public bool RespawnWithCost()
	{
		// Requires a dead agent that is not mid sky drop and a successful fund deduction; then the
		// owed XP is taken and Respawn runs.
		if (ShouldShowRespawnButton() && Manager.GetMoneyManager().OffsetFunds(-GetCurrentRespawnCost()))
		{
            m_Skills.AddXP(-m_CurrentXPRespawnCost);
            m_CurrentXPRespawnCost = 0;
			Respawn();
			return true;
		}

		return false;
	}

	public bool SkyDropWithCost(Vector3 pos)
	{
		// Gated only on the fund deduction, with no check that the agent is dead; then the owed XP
		// is taken and the sky drop starts.
		if (Manager.GetMoneyManager().OffsetFunds(-GetCurrentSkyDropCost()))
		{
            m_Skills.AddXP(-m_CurrentXPRespawnCost);
            m_CurrentXPRespawnCost = 0;
			SkyDrop(pos);
			return true;
		}

		return false;
	}

	public float GetCurrentSkyDropCost()
	{
		var dropReductionBonus = ProgressionManager.Get().GetGlobalBonus(ProgressionManager.BonusType.FREDDesignatorDropCostReduction);
		// Example: 300 still owed plus 500 times a bonus of 0.8 gives 700.
		return GetCurrentRespawnCost() + m_SkyDropCost * dropReductionBonus;
	}

	public bool ShouldShowRespawnButton()
	{
		return m_Dead && !IsDoingSkyDrop();
	}

	internal bool IsCarryingPrototypes()
	{
		return m_Items != null && m_Items.IsCarryingPrototypes();
	}

	public override void OnWardrobeLoaded()
	{
		base.OnWardrobeLoaded();

		// Only the Assassin gets a copy of the sword prefab parented to the wardrobe's sword node,
		// and only when both exist.
		if (GetClass() == AgentAI.AgentClass.Assassin && m_AssassinSword != null)
		{
			// setup sword swipe sword
			Transform nodeTransform = m_Wardrobe.GetAssassinSwordNode();
			if (nodeTransform != null)
			{
				Transform decoy = Instantiate<Transform>(m_AssassinSword, nodeTransform.position, nodeTransform.rotation);
				decoy.parent = nodeTransform;
				decoy.name = "WPN_Sword_01";
			}
		}
	}

	public static IEnumerable<AgentClass> AgentClasses
	{
		// Every enum value except NONE, in enum order.
		get { return AgentClassEnums.Where(x => x != AgentClass.NONE); }
	}

	public static IEnumerable<AgentClass> AgentClassesFromMask( int _agentMask )
	{
		// A class is included when its integer value is set in the mask according to Utils.IsSet.
		return AgentClasses.Where(_ac => Utils.IsSet((int)_ac, _agentMask));
	}

	public static IEnumerable<AgentAI> AgentsFromMask( int _agentMask )
	{
		// Classes whose slot is empty are dropped.
		return AgentClassesFromMask(_agentMask).Select(_ac => GetAgent(_ac)).Where(_ai => _ai != null);
	}

	public static IEnumerable<AgentClass> AgentClassEnums
	{
		get { return System.Enum.GetValues(typeof(AgentClass)).Cast<AgentClass>(); }
	}

	public bool IsBeingRevived
	{
		get { return m_Health.IsBeingRevived; }
	}

	public bool IsDoingSkyDrop()
	{
		Ability ability = m_Abilities.GetAbility(Manager.GetAbilityManager().GetSkyDropAbilityID());
		// True while the SkyDrop flag is set or the sky drop ability is active; && binds before
		// ||, so a missing ability disables only the second test.
		return m_DoingSkyDrop || ability != null && ability.IsActive();
	}

	public override string GetName()
	{
		return AgentClassName();
	}

	//-------------------------------------------------------------------------

	[ClientRpc]
	public void RpcInitialSpawn()
	{
		// Only the owner of this class points its camera at the agent.
		if (Manager.LocalPlayer.IsOwner(GetClass()))
		{
			Manager.GetCamera().Follow(transform);
		}
	}

	//-------------------------------------------------------------------------

	public static AgentAI Spawn(GameObject prefab, Vector3 position, Quaternion rotation, AgentAI oldAgentAi = null, bool degrade = false)
	{
		// Spawning requires an active server. The new object is network-spawned before
		// PostSpawnSetup runs on the server copy.
		if (!NetworkServer.active)
		{
			Debug.LogError("Cannot spawn agent without active server.");
			return null;
		}

		var go = Instantiate(prefab, position, rotation) as GameObject;

		if (go != null)
		{
			var agent = go.GetComponent<AgentAI>();
			var uid = go.GetComponent<UID>();

			// Records the source prefab on the new object's UID.
			uid.SetPrefab(prefab);

			SrNetworkManager.Spawn(go);

			agent.PostSpawnSetup(degrade, oldAgentAi);

			return agent;
		}

		return null;
	}

	//-------------------------------------------------------------------------

	public static void AssignWardrobeOptionsToAgent(
		int clothingPaletteIndex,
		AgentAI.AgentClass agentClass,
		WardrobeManager.WardrobeType selectedWardrobeType,
		WardrobeManager.AccessoryOptions selectedAccessoryOptions)
	{
		// Expects an agent of this class to be registered. The choices are only stored;
		// PostSpawnCloneProcessing applies them when the agent is next spawned.
		GetAgent(agentClass).NextClothingPalette = clothingPaletteIndex;
		GetAgent(agentClass).NextWardrobeType = selectedWardrobeType;
		GetAgent(agentClass).NextAccessoryOptions = selectedAccessoryOptions;
	}

	//--------------------------------------------------------------------------

	public override string GetPlayerName()
	{
		IGamePlayer player = Manager.GetNetworkManager().PlayerManager.GetController(GetClass());
        // Null when no player controls this class.
        return player != null ? player.PlayerName : null;
	}

	public static WardrobeManager.Sex AgentGender(AgentAI.AgentClass _agentClass)
	{
		AgentAI agent = AgentAI.GetAgent(_agentClass);

		if (agent && agent.m_Wardrobe)
		{
			return agent.m_Wardrobe.GetGender();
		}
		
		return WardrobeManager.Sex.Male;		// Failsafe
	}

    //--------------------------------------------------------------------------
    // Serialization methods for Hook callback
    //--------------------------------------------------------------------------

    public void OnNextCloneableIdChanged(int _nextCloneableId)
    {
        // Writing through the network property calls this hook again on a host, but the setter has
        // set syncVarHookGuard during that call, which stops the loop.
        Networkm_NextCloneableId = _nextCloneableId;

        if (NextCloneableIdChanged != null)
        {
            NextCloneableIdChanged();
        }
    }

    //------------------------------------------------------------------------
    // Serializer methods!
    //------------------------------------------------------------------------

    void UNetVersion()
	{
    }

	/// <summary>
	/// On a server with a local client active, setting runs the hook first; the value is then
	/// recorded with dirty bit 0x100000 for OnSerialize.
	/// </summary>
	public int Networkm_NextCloneableId
	{
		get
		{
			return m_NextCloneableId;
		}

		[param: In]
		set
		{
			var modified_bakeOutValue = value;

			const uint modified_channel = 0x100000;

			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnNextCloneableIdChanged(value);
				syncVarHookGuard = false;
			}

			SetSyncVar(modified_bakeOutValue, ref m_NextCloneableId, modified_channel);
		}
	}

	public WardrobeManager.WardrobeType Networkm_NextWardrobeType
	{
		get
		{
			return m_NextWardrobeType;
		}

		[param: In]
		set
		{
			// Dirty bits 0x200000, 0x400000 and 0x800000 mark the three appearance fields, and
			// OnSerialize tests the same bits.
			SetSyncVar(value, ref m_NextWardrobeType, 0x200000u);
		}
	}

	public WardrobeManager.AccessoryOptions Networkm_NextAccessoryOptions
	{
		get
		{
			return m_NextAccessoryOptions;
		}

		[param: In]
		set
		{
			SetSyncVar(value, ref m_NextAccessoryOptions, 0x400000u);
		}
	}

	public int Networkm_NextClothingPalette
    {
        get
        {
            return m_NextClothingPalette;
        }
        [param: In]
        set
        {
            SetSyncVar(value, ref m_NextClothingPalette, 0x800000);
        }
    }

    protected static void InvokeRpcRpcSetRespawnCost(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcSetRespawnCost called on server.");
			return;
		}
		((AgentAI)obj).RpcSetRespawnCost(reader.ReadSingle(), reader.ReadSingle());
	}

	protected static void InvokeRpcRpcInitialSpawn(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcInitialSpawn called on server.");
			return;
		}
		((AgentAI)obj).RpcInitialSpawn();
	}

	public void CallRpcSetRespawnCost(float _currentRespawnCost, float _currentXPRespawnCost)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcSetRespawnCost called on client.");
			return;
		}
		// Writes the RPC id, the object's net id and then the two costs; this order must match
		// InvokeRpcRpcSetRespawnCost.
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcSetRespawnCost);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(_currentRespawnCost);
		networkWriter.Write(_currentXPRespawnCost);
		SendRPCInternal(networkWriter, 0, "RpcSetRespawnCost");
	}

	public void CallRpcInitialSpawn()
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcInitialSpawn called on client.");
			return;
		}
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcInitialSpawn);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		SendRPCInternal(networkWriter, 0, "RpcInitialSpawn");
	}

	/// <summary>
	/// Full state writes all four fields without a mask. Otherwise the dirty mask is written once,
	/// before the first dirty field, and the fields follow in a fixed order. A clean object still
	/// writes the mask, so the reader always finds one. The bit constants equal the values passed
	/// to SetSyncVar.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		const uint modified_bitmask_cloneableid = 1048576;
		const uint modified_bitmask_nextwardrobetype = 2097152;
		const uint modified_bitmask_nextaccessoryoptions = 4194304;
		const uint modified_bitmask_nextclothingpalette = 8388608;

		bool result = base.OnSerialize(writer, forceAll);

		if (forceAll)
		{
			writer.WritePackedUInt32((uint)m_NextCloneableId);
			writer.Write((int)m_NextWardrobeType);
			writer.Write((int)m_NextAccessoryOptions);
			writer.WritePackedUInt32((uint)m_NextClothingPalette);
			return true;
		}

		bool isDirty = false;

		if ((syncVarDirtyBits & modified_bitmask_cloneableid) != 0)
		{
			if (!isDirty)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				isDirty = true;
			}

			writer.WritePackedUInt32((uint)m_NextCloneableId);
		}

		if ((syncVarDirtyBits & modified_bitmask_nextwardrobetype) != 0)
		{
			if (!isDirty)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				isDirty = true;
			}

			writer.Write((int)m_NextWardrobeType);
		}

		if ((syncVarDirtyBits & modified_bitmask_nextaccessoryoptions) != 0)
		{
			if (!isDirty)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				isDirty = true;
			}

			writer.Write((int)m_NextAccessoryOptions);
		}

		if ((syncVarDirtyBits & modified_bitmask_nextclothingpalette) != 0)
		{
			if (!isDirty)
			{
				writer.WritePackedUInt32(syncVarDirtyBits);
				isDirty = true;
			}

			writer.WritePackedUInt32((uint)m_NextClothingPalette);
		}

		if (!isDirty)
		{
			writer.WritePackedUInt32(syncVarDirtyBits);
		}

		return isDirty || result;
	}

	/// <summary>
	/// Reads fields in the same order OnSerialize writes them. Only the clone id goes through its
	/// hook, so NextCloneableIdChanged fires on clients; the appearance fields are assigned without
	/// notification.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
		if (initialState)
		{
			m_NextCloneableId = (int)reader.ReadPackedUInt32();
			m_NextWardrobeType = (WardrobeManager.WardrobeType)reader.ReadInt32();
			m_NextAccessoryOptions = (WardrobeManager.AccessoryOptions)reader.ReadInt32();
			m_NextClothingPalette = (int)reader.ReadPackedUInt32();
			return;
		}

		int dirtyBits = (int)reader.ReadPackedUInt32();
		if ((dirtyBits & 1048576) != 0)
		{
			OnNextCloneableIdChanged((int)reader.ReadPackedUInt32());
		}
		if ((dirtyBits & 2097152) != 0)
		{
			m_NextWardrobeType = (WardrobeManager.WardrobeType)reader.ReadInt32();
		}
		if ((dirtyBits & 4194304) != 0)
		{
			m_NextAccessoryOptions = (WardrobeManager.AccessoryOptions)reader.ReadInt32();
		}
		if ((dirtyBits & 8388608) != 0)
		{
			m_NextClothingPalette = (int)reader.ReadPackedUInt32();
		}
	}

	//--------------------------------------------------------------------------------

	public class SaveStateAgentAI : SaveStateAIEntity {
		/// <summary>
		/// Snapshot of the agent's respawn, clone and appearance state for FromSave. The defaults
		/// mirror the agent's own: -1 for unset ids and 1 for the full cost.
		/// </summary>
		public bool m_DidRespawn;
		public float m_CurrentFullRespawnCost = 1.0f;
		public float m_CurrentRespawnCost;
		public int m_NextCloneableId = -1;
		public int m_NextClothingPalette = -1;
		public List<ModifierData5L> m_ClonedModifiers;
		public WardrobeManager.WardrobeType m_WardrobeType;
		public WardrobeManager.AccessoryOptions m_NextAccessoryOptions;

		public SaveStateAgentAI() {}

		public SaveStateAgentAI( AgentAI _agent) : base (_agent)
		{
			m_DidRespawn = _agent.m_DidRespawn;
			m_CurrentFullRespawnCost = _agent.m_CurrentFullRespawnCost;
			m_CurrentRespawnCost = _agent.m_CurrentRespawnCost;
			m_NextCloneableId = _agent.NextCloneableId;
			m_NextClothingPalette = _agent.NextClothingPalette;
			// Copies the clone manager's current modifiers for the class; FromSave passes them
			// back to SetAgentCloneModifiers.
			m_ClonedModifiers = _agent.CloneModifiers;
			m_WardrobeType = _agent.m_NextWardrobeType;
			m_NextAccessoryOptions = _agent.m_NextAccessoryOptions;
		}
	}
}
