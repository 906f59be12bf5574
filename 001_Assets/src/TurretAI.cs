/*
 * Drives a fixed sentry turret as an AI entity whose behaviour hinges on one test, IsWorking,
 * built from enabled, powered, alive, bonus, hardwired and stun state. Changes to those inputs go
 * through UpdateTurretState, which blinds or restores the turret, swaps a shield modifier and
 * refreshes lights and the map icon. A TurretSpawner, found on clients by a synced id, supplies
 * group, network parents, position and power, and is unlinked on destroy. Security changes move
 * the group between its original value and Resistance, which recolours lights and x-ray. On the
 * server a gun-manager state drives the aiming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class TurretAI : AIEntity, 
	Hardwireable.IHardwireListeners, IMessageHandler, InfoManager.IGetMapToolTipText, NetworkedNode.INetworkedNode, UIEntityInfo.IInfoProvider
{
	/// <summary>
	/// When set, Awake writes m_ShieldsToAdd into the health component's base shield.
	/// </summary>
	public bool			m_AddShields;
	public float		m_ShieldsToAdd = 400f;
	private bool 		m_IsPowered = true;
	private bool 		m_IsHardwired;
	private bool 		m_IsEnabled = true;
	public  TurretTracker 	m_MainBodyTurret;
	public	Color		m_HijackedLightColor;
	public	Color		m_FiringLightColor;
	private Color		m_StandardLightColor = Color.white;
	private Color		m_StandardLightShaftColor;
	public	Color		m_HijackedLightShaftColor;
	public	Color		m_FiringLightShaftColor;
	public MeshRenderer	m_LightShaft;
	public Light		m_Light;
	private SecurityNetwork m_SecurityNetwork;
	private PowerNetwork m_PowerNetwork;
	private NetworkedNode m_NetworkedNode;
	private TurretSpawner m_TurretSpawner;
	protected Color m_CurrentSecurityColor = Color.white;
	private bool m_WasShooting = false;
	/// <summary>
	/// Group taken from the tile map at Start; SetSecurity restores it when the network becomes
	/// secure again.
	/// </summary>
	private GroupID m_OriginalGroupID;
	private bool m_DisabledByBonus;
	private Transform m_Icon;
	
	public Transform	m_IconObject;
	public Transform	m_IconHijackedObject;

	public Color m_HijackedLightingColor = Color.green;

	/// <summary>
	/// Set on the server through SetSpawnerSnid and synced so clients can look up the spawner in
	/// ConfigureFromSpawner.
	/// </summary>
	[SyncVar]
	private long m_SpawnerSnid;

	private RenderBubble.BehaviourWrapper m_RenderBubbleWrapper;
	
	/// <summary>
	/// Shared by every turret: one tinted light-shaft material per colour, filled by
	/// UpdateLightState so turrets showing the same colour reuse one material.
	/// </summary>
	public static Dictionary< Color, Material > ms_ColMats = new Dictionary< Color, Material >();

#region Neon
	/// <summary>
	/// Per-light blink settings read each frame by LightingLogic; m_IsOn holds the last applied
	/// state so lights are toggled only when it changes.
	/// </summary>
	[Serializable]
	public struct Lighting
	{
		public bool m_IsOn;
		public Light m_Light;
		public NeonLight m_NeonLight;
		public float m_FlashTime;
		[Range(0f, 1f)]
		public float m_OnOffRatio;
	}
	public Lighting[] m_Lighting;

	public Material m_HijackedLightingMaterial;
#endregion Neon

	void Awake()
	{
		base.Awake();
		
		SyncRotation = false;
		SyncPosition = false;
		
		// The standard colours must be captured here, before UpdateLightState overwrites the light
		// colour and swaps the shaft material.
		m_StandardLightColor = m_Light.color;
		m_StandardLightShaftColor = m_LightShaft.sharedMaterial.GetColor( "_TintColor" );
		m_SecurityNetwork = GetComponent<SecurityNetwork>();
		m_PowerNetwork = GetComponent<PowerNetwork>();
		m_NetworkedNode = GetComponent<NetworkedNode>();

		if( m_AddShields )
		{
			m_Health.m_baseShield = m_ShieldsToAdd;
		}

		FixTooltipOnAttachedSecurityTerminal();
	}

	override public void OnStartClient()
	{
		base.OnStartClient();
		ConfigureFromSpawner();
	}

	void ConfigureFromSpawner()
	{
		// If no spawner matches the synced id, the turret keeps its own group, position and links.
		m_TurretSpawner = AIWorld.Get().FindFromSnid<TurretSpawner>( m_SpawnerSnid );
		if( m_TurretSpawner )
		{
			m_UID.m_Group = m_TurretSpawner.Uid.m_Group;
			// Links this node under each of the spawner's parents in both directions, so the
			// turret draws power and security state from the same parents.
			foreach (var parent in m_TurretSpawner.NetworkedNode.m_Parents)
			{
				parent.AddChild(m_NetworkedNode);
				m_NetworkedNode.AddParent(parent);
			}

			PowerNetwork.UpdateParentNetworkNode();
			SecurityNetwork.UpdateParentNetworkNode();

			transform.position = m_TurretSpawner.transform.position;
			transform.rotation = m_TurretSpawner.transform.rotation;

			// Applies the parent network's current power flags at once rather than waiting for the
			// next change.
			SetPowered(PowerNetwork.GetPoweredState());

			if (SrNetworkManager.RemoteClient){
				m_TurretSpawner.SetRemoteInstance(this);
			}

			UpdateHardwiredState();
		}
	}

	void UpdateHardwiredState()
	{
		if (m_TurretSpawner)
		{
			// The turret counts as hardwired when any hardwire point on its spawner is.
			UpdateHardwired(m_TurretSpawner.HardwirePoints.Any( _h => _h.IsHardwired ));
		}
	}

	void UnlinkSpawner()
	{
		if (m_TurretSpawner)
		{
			foreach (var parent in m_TurretSpawner.NetworkedNode.m_Parents)
			{
				parent.RemoveChild(m_NetworkedNode);
			}
			
			if (SrNetworkManager.RemoteClient){
				m_TurretSpawner.UnregisterRemoteInstance(this);
			}
			
			m_TurretSpawner = null;
		}
	}
	
	protected override System.Collections.IEnumerator ClientSpawnRoutine()
	{
		// Items and weapon are restored only after skills are initialized; the fail value is first
		// copied from its networked counterpart.
		yield return this.WaitUntilTrue(() => SkillManager.Initialized);
		m_RandomFailValue = m_RandomFailValueNet;
		RespawnItems();
		SetWeapon(CurrentWeaponTypeSynced);
	}

	// Use this for initialization
	void Start()
	{
		if( m_LightShaft != null )
		{
			m_LightShaft.gameObject.SetActive( true );
			m_LightShaft.enabled = true;
		}

		// Tiles with no group default to Corporate.
		m_Group = TileMap.Get().GetGroup( transform.position );
		if( m_Group == GroupID.None )
			m_Group = GroupID.Corporate;
		m_OriginalGroupID = m_Group;

		CommonSetup();
		
		m_AIAbilities &= ~AIAbilities.AcceptsBodies; // can't put bodies in our turret
		m_EditorFlags |= EntityEditorFlags.NoReload;
	
		m_Flags |= EntityFlags.IsTurret;
		
		// Evaluates the sentry-gun bonus once at start; the subscription below re-runs the check
		// on later changes and is removed in OnDestroy.
		OnBonusChange( ProgressionManager.BonusType.disabledSentryGuns );
		// Passing false keeps this first state update silent when the level loads.
		UpdateTurretState(false);

		m_Weapons.XrayColor = GetXrayColor();

		// Only the server respawns items and draws the weapon here; clients do it in
		// ClientSpawnRoutine.
		if (isServer)
		{
			RespawnItems();
			GetWeaponOut( false );
		}

		ProgressionManager.Get().OnBonusChange += OnBonusChange;

		m_Stats.m_Bravery = 9999.0f;
    }

	void RespawnItems()
	{
		var respawnables = GameObjectExtensions.GetInterfaces<IRespawnable>(gameObject);
		foreach (var respawnable in respawnables)
		{
			respawnable.Respawned(false);
		}
	}

	private bool IsSecure()
	{
		return GetComponent<SecurityNetwork>().IsSecure();
	}

	Color GetXrayColor()
	{
		return IsSecure() ? Color.red : Color.cyan;
	}

	void OnBonusChange( ProgressionManager.BonusType b )
	{
		if( b == ProgressionManager.BonusType.disabledSentryGuns  )
		{
			// The bonus is checked per compound, by its district and type; a turret outside any
			// compound leaves m_DisabledByBonus unchanged.
			CompoundArea ca = TileMap.Get().GetCompoundArea( transform.position );
			if( ca != null )
			{
				Compound c = ca.GetParent();
				if( c != null )
				{
					m_DisabledByBonus = ProgressionManager.Get().HasCompoundBonus( b, c.GetDistrict(), c.m_CompoundType );
					UpdateTurretState();
				}
			}
		}
	}
	
	/// <summary>
	/// Single gate read by UpdateTurretState, the light and blink logic and the per-frame body
	/// tracking.
	/// </summary>
	public bool IsWorking()
	{
		if( !m_IsEnabled || !m_IsPowered || !m_Health.is_alive 
			|| m_DisabledByBonus || m_IsHardwired || (m_Flags & EntityFlags.Stunned) != 0 )
			return false;
		return true;
	}

	public void SetEnabled( bool val )
	{
		m_IsEnabled = val;
		UpdateTurretState(false);
	}
	
	void UpdateTurretState( bool sound = true )
	{
		// With no modifiers component yet, the turret state is left untouched.
		if( m_Modifiers == null )
			return;

		// Sound is suppressed only for the modifier changes below and re-enabled afterwards, so
		// the flag never stays set.
		m_Modifiers.m_SoundDisable = !sound;
		
		// A non-working turret is blinded, drops every AI state and gets a zero shield modifier
		// keyed by its id; once working again that modifier is removed and the base state rebuilt.
		if( !IsWorking() )
		{
			m_UID.m_IsBlind = true;
			m_Stack.Clear();
			m_Modifiers.AddModifier( ModifierType.ShieldModifier, 0.0f, 0f, (ulong)m_UID.GetID() );
		}
		else
		{
			m_UID.m_IsBlind = false;
			m_Modifiers.RemoveModifier(ModifierType.ShieldModifier, m_UID.GetID() );
			AddBaseState();
		}
		
		m_Modifiers.m_SoundDisable = false;
		
		UpdateLightState();

		UpdateIcon();
	}
	
	public void SetPowered( int _flags )
	{
		// Bit 0 means powered and bit 1 means play sound; for example 3 powers up with sound, 2
		// powers down with sound, 1 powers up silently.
		bool powered = ( _flags & 1 ) == 1;
		bool sound = ( _flags & 2 ) == 2; // this should be passed through to the animator to say whether or not the disappear/appear animations should make a sound or not.

		m_IsPowered = powered;
		UpdateTurretState( sound );
	}
	
	void UpdateLightState()
	{
		m_LightShaft.enabled = IsWorking();
		m_LightShaft.tag = IsWorking() ? "Untagged" : "RenderBubbleIgnore";
		m_Light.gameObject.SetActive( IsWorking() );

		// Resistance turrets use the hijacked colours; the firing colours override only
		// non-Resistance ones.
		m_Light.color = m_Group != GroupID.Resistance ? m_StandardLightColor : m_HijackedLightColor;
		Color shaftCol = (m_Group != GroupID.Resistance) ? m_StandardLightShaftColor : m_HijackedLightShaftColor;
		if( m_Group != GroupID.Resistance && IsShooting() )
		{
			m_Light.color	= m_FiringLightColor;
			shaftCol		= m_FiringLightShaftColor;
		}
		
		// An unseen colour gets a copy of the current shaft material tinted through _TintColor,
		// which is cached in ms_ColMats.
		if (ms_ColMats.ContainsKey(shaftCol))
		{
			m_LightShaft.sharedMaterial = ms_ColMats[shaftCol];
		}
		else
		{
			Material newMaterial = new Material( m_LightShaft.sharedMaterial );
			newMaterial.SetColor( "_TintColor", shaftCol );
			m_LightShaft.sharedMaterial = newMaterial;
			ms_ColMats[shaftCol] = newMaterial;
		}

		// Extra lights and neon switch to the hijacked colour and material under Resistance;
		// otherwise they turn red and revert to their active material.
		for (int i=0; i<m_Lighting.Length; i++)
		{
			if (m_Group == GroupID.Resistance)
			{
				if( m_Lighting[i].m_Light != null )
				{
					m_Lighting[i].m_Light.color = m_HijackedLightingColor;
				}

				if (m_Lighting[i].m_NeonLight != null)
				{
					m_Lighting[i].m_NeonLight.SetColor( m_HijackedLightingMaterial );
				}
			}
			else
			{
				if( m_Lighting[i].m_Light != null )
				{
					m_Lighting[i].m_Light.color = Color.red;
				}

				if (m_Lighting[i].m_NeonLight != null)
				{
					m_Lighting[i].m_NeonLight.RevertActiveMaterial();
				}
			}
		}
	}
	
	public bool IsHardwired()
	{
		return m_IsHardwired;
	}
	
	public void UpdateHardwired( bool isHardwired )
	{
		m_IsHardwired = isHardwired;
		UpdateTurretState();
	}

	public void AssignHardwireable( Hardwireable h )
	{
	}

	public void SetSecurity( bool secure )
	{
		if( m_Stack == null )
		{
			return;
		}
		m_Stack.Clear();

		// Going insecure moves a live turret to Resistance; a dead one keeps its group, but the
		// ChangeGroup event fires either way.
		if( secure )
		{
			m_Group = m_OriginalGroupID;
		}
		else
		{			
			if( m_Health.is_alive )
			{
				m_Group = GroupID.Resistance;
			}
			CallBackAIEvents( AIEventNotification.ChangeGroup );
		}
		UpdateTurretState();
		// The x-ray colour follows the security network: red when secure, cyan otherwise.
		SetXrayColor( GetXrayColor() );
	}

	protected void SetXrayColor( Color color )
	{
		// Skips the x-ray update when the colour has not changed.
		if (color != m_CurrentSecurityColor)
		{
			m_Weapons.XrayColor = m_CurrentSecurityColor = color;
            Xray.SetAllXrayColor( gameObject, m_CurrentSecurityColor );
		}
	}
	
	protected override void AddBaseState()
	{
		// A client that is not also the server never builds AI states; the server or host runs the
		// turret's behaviour.
		if (NetworkClient.active && !NetworkServer.active)
			return;
		
		// sentry gun, stand and spin and shoot at stuff
		if( m_Stack.Find( typeof( StateTurretGunManager ), false ) == null )
		{
			// The gun manager is pushed only if none is on the stack and a right-hand weapon
			// exists.
			if( m_Weapons.GetRightWeapon() != null )
			{
				m_Stack.Push( new StateTurretGunManager( transform, m_Weapons.GetRightWeapon() ), null );
			}
		}
	}
	
	public override bool HandleMessage( Message _msg )
	{
		// Every message is passed to the state stack and reported as handled.
		m_Stack.HandleMessage( _msg, false );
		return true;
	}
	
	public override void ChangeFogVisibility( bool _vis )
	{
		// Ignores the requested visibility: the turret is always treated as visible and stays
		// enabled.
		base.ChangeFogVisibility( true );
		enabled = true;
	}

	/// <summary>
	/// Turrets finish reloading at once.
	/// </summary>
	public override void Reload(){ ReloadFinished( 0 ); }
		
	public override void SetAimForTarget(Vector3 _pos, Weapon _weapon = null, bool _immediate = false)
	{
		m_MainBodyTurret.SetTarget( _pos );
	}

	public override void ClearAim()
	{
		m_MainBodyTurret.SetTarget( Vector3.zero );
	}
	
	public override void SetShootYaw( float _yaw )
	{
		m_MainBodyTurret.transform.SetEulerY( _yaw );
	}

	public override float GetShootYaw(){ return m_MainBodyTurret.transform.rotation.eulerAngles.y; }

	void Update()
	{
		if( DebugOptions.ms_DebugEnabled )
		{
			if( DEBUG_text.ms_CurrentPageIndex == 3 )
			{
				DEBUG_text.SetText( DebugPage.State, transform, " Group: " + m_Group + " looks like: " + m_UID.m_GroupLooksLike + " was: " + m_UID.m_GroupWas, false, 0 );
			}
			
			MeshRenderer[] rends = GetComponentsInChildren<MeshRenderer>();
			
			string str = string.Empty;
			foreach( MeshRenderer mr in rends )
			{
				str += "\n" + mr.name + " " + mr.enabled;
			}
			
			DEBUG_text.SetText( transform, "m_IsVisible: " + m_IsVisible + ", tag: " + tag + ", renderable: " + str, false );
		}

		m_Stack.Update();

		// The state stack updates every frame, but body tracking runs only while the turret works.
		if( IsWorking() )
		{
			m_MainBodyTurret.UpdateLogic( this );
		}
		
		// Lights are refreshed only when shooting starts or stops, not every frame.
		if( IsShooting() != m_WasShooting )
		{
			m_WasShooting = !m_WasShooting;
			UpdateLightState();
		}

		LightingLogic();
	}
	
	public override void WeaponShotFired()
	{
		CallBackAIEvents( AIEventNotification.FiredWeapon );
	}

	override public Vector3 LookForward{ get {return m_MainBodyTurret.transform.forward;} }

	public SecurityNetwork SecurityNetwork { get { return m_SecurityNetwork; } }

	public PowerNetwork PowerNetwork { get { return m_PowerNetwork; } }

	// stop being auto-spinny
	public override void Knockback( Vector3 knockback, float downTime = 4.0f ){}
	
	// stop being auto-spinny
	public override void Flinch(){}

	public override void Stunned( float time = 4.0f )
	{
		base.Stunned( time );
	}

	public override void SetAnimTrigger( HashString nameHash, bool _sendNet = false ){}

	// set a position aside from the targeting system that we should start facing ASAP
	public override void SetForceFacePosWithin( Vector3 _pos, float _withinCOA ){}
	
	public override string GetDescription()
	{
		return TextManager.GetLoc( "INFO_DESC_TURRET" );
	}

	public override string GetSummary()
	{
		return string.Empty;
	}

	public override int GetOrderOffset()
	{
		return 1;
	}

	public override void Death( float val )
	{
		base.Death( val );
		// Destruction raises a loud danger noise that all groups within standard enemy hearing
		// range can hear.
		AIWorld.Get().AddMessage( Message.CreateMessage( EventMessageType.NOISE_DANGER_LOUD, transform, transform.position, 
		                                                AIWorld.ms_StandardEnemyHearingRange, 0.7f, Message.AllGroups, Projectile.InSilentVolume( transform.position ) ) );
		SquadManager.RegisterDestruction( 0.35f, transform.position, 1.0f );
	}
	public override bool IsHuman(){ return false; }

	public void UpdateState( bool _sound )
	{
		this.SetSecurity( GetComponent<SecurityNetwork>().IsSecure() );
	}
	
	public void UpdateTimer(){}

	void FixTooltipOnAttachedSecurityTerminal()
	{
		var node = m_NetworkedNode;
		SecurityNetwork securityNetwork;
		while (node.m_Parents != null && node.m_Parents.Count > 0)
		{
			for (int i = 0; i < node.m_Parents.Count; i++)
			{
				securityNetwork = node.m_Parents[i].GetComponent<SecurityNetwork>();
				if (securityNetwork != null)
				{
					node = node.m_Parents[i];
				}
			}
			break;
		}

		// The tooltip goes on the Hackable of whichever node the search stopped on; that is the
		// turret's own node when no parent has a SecurityNetwork.
		var hackable = node.GetComponent<Hackable>();
		if (hackable != null)
		{
			hackable.m_HackTooltip = "TOOLTIP_SECURITY_HACK_TURRET";
		}
	}

	void LightingLogic()
	{
		bool working = IsWorking();
		bool shooting = IsShooting();
		if (m_Lighting != null)
		{
			for (int i=0; i<m_Lighting.Length; i++)
			{
				// While shooting, the blink period shrinks to 15% and the on share becomes half.
				// Example: m_FlashTime 2 with ratio 0.25 gives 0.5 s on per 2 s when idle and 0.15
				// s on per 0.3 s while shooting. A flash time of zero or less keeps the light on
				// while working.
				float flashTime = m_Lighting[i].m_FlashTime * (shooting ? 0.15f : 1f);
				float onOffRatio = shooting ? 0.5f : m_Lighting[i].m_OnOffRatio;

				bool lightOn = working 
					&& (m_Lighting[i].m_FlashTime <= 0f || (Time.time % flashTime) < (flashTime * onOffRatio));
				if (lightOn != m_Lighting[i].m_IsOn)
				{
					m_Lighting[i].m_IsOn = lightOn;
					if (m_Lighting[i].m_NeonLight != null)
					{
						m_Lighting[i].m_NeonLight.Activate(lightOn);
					}
					if (m_Lighting[i].m_Light != null)
					{
						m_Lighting[i].m_Light.gameObject.SetActive(lightOn);
					}
				}
			}
		}
	}

	public override void OnDestroy()
	{
		if (m_RenderBubbleWrapper != null)
		{
			RenderBubble.Get().RemoveTurret( m_RenderBubbleWrapper );
			m_RenderBubbleWrapper = null;
		}

		base.OnDestroy();

		// During application quit, spawner unlinking and the bonus unsubscription are skipped.
		if (!Manager.ApplicationQuitting )
		{
			UnlinkSpawner();
			ProgressionManager.Get().OnBonusChange -= OnBonusChange;
		}
	}

	public override void UpdateIcon()
	{
		CreateIcon();
	}

	private void DestroyIcon()
	{
		if( m_Icon != null )
		{
			Manager.Destroy( m_Icon.gameObject );
			m_Icon = null;
		}
	}

	private void CreateIcon()
	{
		// Each update replaces the icon: the old one is destroyed, and a new one, chosen by
		// security state, is parented to the turret.
		DestroyIcon();
		m_Icon = (Transform)Instantiate( SecurityNetwork.IsSecure() ? m_IconObject : m_IconHijackedObject, transform.position, Quaternion.identity );
		m_Icon.name = this.name + "_ICON";
		m_Icon.SetParent( transform );
	}

	public string GetMapToolTipText()
	{
		UIEntityInfo info = GetComponent<UIEntityInfo>();
		return info.GetTitle();
	}
	
	public string GetMapLegendText()
	{
		return GetMapToolTipText();
	}

	public void SetSpawnerSnid(long spawnerSnid)
	{
		m_SpawnerSnid = spawnerSnid;
	}

	public override void GenGore(){}

	// if we die while visible to the player, we shouldn't create the bubble, it should be dealt with elsewhere
	public override bool ShouldCreateSuspicionBubbleIfIKill(){ return false; }

	// probably not possible, maybe have them want to hijack it, but actually just make a floppy disk
	public override bool ValidHijackTarget(){ return false; }

	public override void SetRenderEnable( RenderDisable _flag )
	{
		// m_VisFlags holds one bit per RenderDisable reason. Enabling clears that bit and turns
		// the component on, disabling sets it and turns it off, and repeated calls with the same
		// flag do nothing.
		if( ( m_VisFlags & (int)_flag ) == 0 )
			return;

		this.enabled = true;
		this.VisFlags = m_VisFlags & ~(int)_flag;
	}

	public override void SetRenderDisable( RenderDisable _flag )
	{
		if( ( m_VisFlags & (int)_flag ) != 0 )
			return;

		this.enabled = false;
		this.VisFlags = m_VisFlags | (int)_flag;
	}
        
	override public void MSG_Regenerate( float val )
	{
		// Only the server handles regeneration, by asking the spawner to respawn the turret.
		if (isServer)
		{
			m_TurretSpawner.RequestRespawn();
		}
	}
}
