/*
 * Relays one player's gameplay actions through the server to every other client, on top of UNet's
 * Command and ClientRpc calls. Local helpers such as AdvanceAbility, AbilityActiveFinished and
 * IssueNewCommand turn Transforms into network ids (NID from NetworkIdentity, or SUID from UID)
 * and call a Command. The Command runs on the server and mostly forwards to a ClientRpc. Each
 * client then resolves the entity through AIWorld, finds the Ability by id and applies it. The
 * static m_AllClients list collects the server-side instances so camera focus positions can be
 * gathered. Ability advances that arrive before the local state matches, or while the entity
 * ignores input, are deferred through coroutines, and m_DelayedAdvanceAbility keeps targeted
 * advances in arrival order.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public partial class Client : NetworkBehaviour {

	/// <summary>
	/// Written on the server by CmdSetClientFocusPos and read for every client by
	/// UpdateClientFocusPosArray.
	/// </summary>
	public Vector3 m_CameraFocusPos;
	/// <summary>
	/// Filled in OnStartServer and emptied in OnDestroy, so entries are only added where this
	/// object starts as a server object. The list is static and shared by every instance.
	/// </summary>
	static public List<Client> m_AllClients = new List<Client>();

	// Use this for initialization

	public bool IsLocalPlayer()
	{
		return isLocalPlayer;
	}

	#region Client_RegisterMessageHandler
	/// <summary>
	/// Set when Awake already registered the live-update handler, so Start does not register it a
	/// second time.
	/// </summary>
	bool m_RegisteredMessageHandlerOnAwake = false;
	void Awake()
	{

		// If the connection does not exist yet in Awake, registration is left to Start.
		if( connectionToServer == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.Log( "Awake:No Connection to Server ");
			return;
		}

		// Message id 1002 ties raw network messages to OnAIEntityLiveUpdate, and the sender must
		// use the same id.
		connectionToServer.RegisterHandler((short)1002, OnAIEntityLiveUpdate);
		m_RegisteredMessageHandlerOnAwake = true;
		if( DebugOptions.ms_DebugNetEnabled )
			Debug.Log( "Awake: Start Client Register live message Handler ");
	}

	void Start () {

		// Only the local player's copy hooks into InputControl and goes on to register handlers.
		// Copies that represent other players stop here.
		if( isLocalPlayer )
			Manager.GetInputControl().m_Client = this;
		else
			return;

		if( DebugOptions.ms_DebugNetEnabled )
			Debug.Log( "Register client with InputControl hasAuthority "+hasAuthority+" connectionToServer:"+connectionToServer );

		if( connectionToServer == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.Log( "Start: Other player client "+hasAuthority+" isLocalPlayer "+isLocalPlayer); 
			return;
		}

		if( connectionToServer == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.Log( "No Connection to Server ");
			return;
		}

		// This is the fallback for when Awake ran before connectionToServer was available.
		if( !m_RegisteredMessageHandlerOnAwake )
		{
			connectionToServer.RegisterHandler((short)1002, OnAIEntityLiveUpdate);
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.Log( " Start Client Register live message Handler ");
		}
		if( DebugOptions.ms_DebugNetEnabled )
		{
			if( connectionToServer == null )
				Debug.Log( "Start:No Connection to Server ");
			else
				Debug.Log( "Start:HAS Connection to Server ");

			if( connectionToClient == null )
				Debug.Log( "Start:No Connection to Client ");
			else
				Debug.Log( "Start:HAS Connection to Client ");
		}
	}

	/// <summary>
	/// OnStartServer runs only on the server or host, which is why m_AllClients is filled only
	/// there.
	/// </summary>
	public override void OnStartServer()
	{
		base.OnStartServer();
		m_AllClients.Add(this);
	}
	/// <summary>
	/// Removing an instance that was never added leaves the list unchanged.
	/// </summary>
	public void OnDestroy()
	{
		m_AllClients.Remove(this);
	}

	/// <summary>
	/// Runs on the server copy of this player's Client, so the stored position is the one
	/// UpdateClientFocusPosArray reads.
	/// </summary>
	[Command]
	public void CmdSetClientFocusPos( Vector3 _clientPos )
	{
		m_CameraFocusPos = _clientPos;
		return;
	}

	/// <summary>
	/// Rebuilds _ret from the static list, so the result is the same whichever instance is called.
	/// Destroyed Unity objects compare equal to null and are skipped. For example, three entries
	/// with one destroyed yield two positions.
	/// </summary>
	public void UpdateClientFocusPosArray( ref List<Vector3> _ret )
	{
		_ret.Clear();
		for( int i = 0; i < m_AllClients.Count; i++ )
		{
			if( m_AllClients[i] == null )
				continue;
			_ret.Add( m_AllClients[i].m_CameraFocusPos);
		}
	}
	#endregion


	/// <summary>
	/// Only the local player's copy goes past this point, and it only writes connection
	/// diagnostics.
	/// </summary>
	public override void OnStartClient () {
		base.OnStartClient();

		if( !isLocalPlayer )
			return;

		if( DebugOptions.ms_DebugNetEnabled )
		{
			if( connectionToServer == null )
				Debug.Log( "OnStartClient:No Connection to Server ");
			else
				Debug.Log( "OnStartClient:HAS Connection to Server ");

			if( connectionToClient == null )
				Debug.Log( "OnStartClient:No Connection to Client ");
			else
				Debug.Log( "OnStartClient:HAS Connection to Client ");
		}


	}

	#region AIEntityLiveUpdates
	/// <summary>
	/// Deserializes the live-update payload and resolves its entity by NID. It then runs
	/// ReceiveLiveUpdate as a coroutine on that entity's AIEntity, so the coroutine stops if that
	/// entity is destroyed.
	/// </summary>
	public void OnAIEntityLiveUpdate(NetworkMessage _msgRaw)
	{
		
		AIEntity.LiveUpdateAIEntity msg = _msgRaw.ReadMessage<AIEntity.LiveUpdateAIEntity>();
		if( DebugOptions.ms_DebugEnabled )
			Debug.Log( "OnAIEntityLiveUpdate msg received for NID "+msg.m_NID );
		UID nid = AIWorld.Get().GetNID(msg.m_NID);
		if( nid == null )	// if it doesnt exist, then we may have loaded a new version of it in to the world, or we havent received it, so drop this update
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError( "OnAIEntityLiveUpdate cant Find target "+msg.m_NID );
			return;
		}

		// The entity found by NID is assumed to carry an AIEntity component.
		nid.GetComponent<AIEntity>().StartCoroutine(nid.GetComponent<AIEntity>().ReceiveLiveUpdate(msg));
	}
	#endregion

    #region ConnectToCrossPlatform
    public void ConnectToServer()
	{
		// Connection is handled entirely by the Server singleton, which receives this Client.
		Server.Get().Connect(this);

	}
    #endregion

    #region Connect/Disconnect Callback Functions
    public void Connected( int _id )
	{
	}

	#endregion

	#region Command Helpers
	/// <summary>
	/// These lookup helpers wrap the AIWorld id tables and only add logging when debugging is on.
	/// They still return null, so every caller must check the result.
	/// </summary>
	private UID GetSUID( uint id )
	{
		UID ret = AIWorld.Get().GetSUID(id);
		if( ret == null )
		{
			if( DebugOptions.ms_DebugNetEnabled ) 
				Debug.LogError("Entity with sid "+id+" does not exsist."+AIWorld.Get().GetSUID(id));
		}
		return ret;
	}

	private UID GetNID( uint id )
	{
		UID ret = AIWorld.Get().GetNID(id);
		if( ret == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("Entity with nid "+id+" does not exsist." + AIWorld.Get().GetNID(id));
		}
		return ret;
	}

	private UID GetUID(uint id)
	{
		UID ret = AIWorld.Get().GetUID(id);
		if( ret == null && DebugOptions.ms_DebugNetEnabled )
			Debug.LogError("Entity with uid "+id+" does not exsist.");
		return ret;
	}
	#endregion
	#region CancelAbility
	public void CancelAbility( uint NID, int _ID, string _debug )
	{
		// This client's own netId is sent as the player id so the server and other clients can
		// tell who issued the cancel.
		CmdCancelAbility( NID, _ID, GetComponent<NetworkIdentity>().netId.Value, _debug );

	}

	//server
	[Command]
	public void CmdDumpTeleportNeeded( uint NID, Vector3 _serverPos, Vector3 _clientPos )
	{
		// The server resolves the entity and lets its own RPC broadcast both positions. An unknown
		// NID is ignored without logging.
		UID target = AIWorld.Get().GetNID(NID);
		if( target != null )
		{
			AIEntity aie = target.GetComponent<AIEntity>();
			aie.RpcDumpTeleportNeeded( _serverPos, _clientPos );
		}
	}

	[Command]
	public void CmdClientRequestsStateStack( uint NID )
	{
		// Asks the server to rebuild the entity's state stack. An entity without a stack only logs
		// an error.
		UID target = AIWorld.Get().GetNID(NID);
		if( target != null )
		{
			AIEntity aie = target.GetComponent<AIEntity>();
			if( aie.m_Stack != null )
				aie.m_Stack.RecreateStates();
			else
				Debug.LogError( aie+" Has no states ");
		}
	}

	[Command]
	public void CmdCancelAbility( uint NID, int _ID, uint _playerID, string _debug )
	{
		// This is a pure relay: every argument reaches all clients unchanged.
		RpcCancelAbility( NID, _ID, _playerID, _debug );
	}

	private void FinishedTask( State _state )
	{
		// Resets the state's entity task importance to zero.
		_state.m_AIEntity.SetTaskImportance(0);
	}

	[ClientRpc]
	public void RpcCancelAbility( uint NID, int _ID, uint _playerID, string _debug )
	{
		// The RPC runs on every client on this player's Client object. The copy where
		// isLocalPlayer is true belongs to the client that issued the cancel, so that client skips
		// it here. Each missing link in the chain NID, then Abilities, then ability id stops the
		// call.
		if( isLocalPlayer )
			return;

		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcCancelAbility cant find NID "+NID);
			return;
		}
		
		Abilities abilityObject = t.GetComponent<Abilities>();
		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcCancelAbility cant find Abilities "+NID);
			return;
		}
		

		Ability ability = abilityObject.GetAbility(_ID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcCancelAbility cant find ability ID"+_ID);
			return;
		}

		ability.CancelNet();

		return;
	}

	public void AbilityActiveFinished( uint NID, int _ID, Transform target, Ability.AbilityState _currentState )
	{
		// Target encoding: null is sent as NID 0, which receivers read as no target. A
		// NetworkIdentity target sends its netId. Otherwise a UID target goes through the SUID
		// path. A target with both components uses its NID because that check comes first. A
		// target with neither sends nothing.
		if( target == null )
		{
			CmdAbilityActiveFinishedNI( NID, _ID, 0, GetComponent<NetworkIdentity>().netId.Value, _currentState );
			return;
		}

		NetworkIdentity nidTarget = target.GetComponent<NetworkIdentity>();
		if( nidTarget != null )
		{
			CmdAbilityActiveFinishedNI( NID, _ID, nidTarget.netId.Value, GetComponent<NetworkIdentity>().netId.Value, _currentState );
			return;
		}
		
		UID uidTarget = target.GetComponent<UID>();
		if( uidTarget != null )
		{
			CmdAbilityActiveFinishedSUID( NID, _ID, uidTarget.GetSUID(), GetComponent<NetworkIdentity>().netId.Value, _currentState );
			return;
		}

		if( DebugOptions.ms_DebugNetEnabled )
			Debug.LogError( " AbilityActiveFinished didnt do anything "+_ID+" target "+target+" _currentState "+_currentState );
	}
	
	/// <summary>
	/// Server-side relays that pass every argument unchanged to the matching ClientRpc.
	/// </summary>
	[Command]
	public void CmdAbilityActiveFinishedNI( uint NID, int _ID, uint targetNID, uint _playerID, Ability.AbilityState _currentState)
	{
		RpcAbilityActiveFinishedNI( NID, _ID, targetNID, _playerID, _currentState );
	}	
	
	[Command]
	public void CmdAbilityActiveFinishedSUID( uint NID, int _ID, uint targetUID, uint _playerID, Ability.AbilityState _currentState)
	{
		RpcAbilityActiveFinishedSUID( NID, _ID, targetUID, _playerID, _currentState );
	}


	
	[ClientRpc]
	public void RpcAbilityActiveFinishedNI( uint NID, int _ID, uint targetNID, uint _playerID, Ability.AbilityState _currentState)
	{
		// The sender returns here, as in the other ability RPCs.
		if( isLocalPlayer )
			return;

		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcAbilityActiveFinishedNI cant find NID "+NID);
			return;
		}
		
		Abilities abilityObject = t.GetComponent<Abilities>();
		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcAbilityActiveFinishedNI cant find Abilities "+NID);
			return;
		}
		
		Ability ability = abilityObject.GetAbility(_ID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcAbilityActiveFinishedNI cant find ability ID"+_ID);
			return;
		}

		// This runs only when the receiver's ability is in the same state the sender saw. A
		// mismatch is logged even with debugging off, and the call is dropped rather than delayed.
		// The state is checked before the target is resolved.
		if( ability.m_State != _currentState )
		{
			Debug.LogError(abilityObject.transform+" RpcAbilityActiveFinishedNI Skip Because state mis match"+_ID+"ability.m_State != _currentState "+ability.m_State+" "+_currentState);
			return;
		}

		// A target id of 0 means the ability finished with no target.
		if( targetNID == 0 )
		{
			ability.ActiveFinishedTriggerNet(null);
			return;
		}

		UID targt = AIWorld.Get().GetNID(targetNID);
		
		if( targt == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcAbilityActiveFinishedNI cant find targetNID "+targetNID);
			return;
		}
		
		
		ability.ActiveFinishedTriggerNet(targt.transform);
	}
		
	
	[ClientRpc]
	public void RpcAbilityActiveFinishedSUID( uint NID, int _ID, uint targetSUID, uint _playerID, Ability.AbilityState _currentState)
	{
		if( isLocalPlayer )
			return;

		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcActiveFinishedTriggerSUID cant find NID "+NID);
			return;
		}
		
		Abilities abilityObject = t.GetComponent<Abilities>();
		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcActiveFinishedTriggerSUID cant find Abilities "+NID);
			return;
		}
		
		Ability ability = abilityObject.GetAbility(_ID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcActiveFinishedTriggerSUID cant find ability ID"+_ID);
			return;
		}

		if( ability.m_State != _currentState )
		{
			Debug.LogError(abilityObject.transform+" RpcActiveFinishedTriggerSUID Skip Because state mis match"+_ID+"ability.m_State != _currentState "+ability.m_State+" "+_currentState);
			return;
		}

		if( targetSUID == 0 )
		{
			ability.ActiveFinishedTriggerNet(null);
			return;
		}

		// The target is looked up in the static id table, not by NID.
		UID targt = AIWorld.Get().GetSUID(targetSUID);
		
		if( targt == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcActiveFinishedTriggerSUID cant find targetSUID "+targetSUID);
			return;
		}
		
		
		ability.ActiveFinishedTriggerNet(targt.transform);
	}
	#endregion
	#region NetworkCommandsClientRpc
	public void AdvanceAbility( uint NID, int _ID, Vector3 point, Transform target, bool ignoreSelectionCheck, Ability.AbilityState _currentState , float _rndVal, ExtraAbilityData _extra)
	{

		// The same target encoding as AbilityActiveFinished is used here. The ignoreSelectionCheck
		// argument is not forwarded, since every path sends true. _rndVal travels along so that
		// receivers use the sender's random fail value.
		if( target == null )
		{
			CmdAdvanceAbilityNI( NID,  _ID,  point,  0, true, GetComponent<NetworkIdentity>().netId.Value, _currentState, _rndVal, _extra );
			return;
		}
		
		NetworkIdentity nidTarget = target.GetComponent<NetworkIdentity>();
		if( nidTarget != null )
		{
			CmdAdvanceAbilityNI( NID,  _ID,  point,  (uint)nidTarget.netId.Value, true, GetComponent<NetworkIdentity>().netId.Value, _currentState, _rndVal, _extra );
			return;
		}
		else 
		{
			UID uidTarget = target.GetComponent<UID>();
			if( uidTarget != null )
			{
				CmdAdvanceAbilitySUID( NID,  _ID,  point,  uidTarget.GetSUID(), true, GetComponent<NetworkIdentity>().netId.Value, _currentState, _rndVal, _extra );
				return;
			}
		}
		if( DebugOptions.ms_DebugNetEnabled )
			Debug.LogError( " Advance ability didnt do anything "+_ID+" target "+target+" _currentState "+_currentState );

	}

	[Command]
	public void CmdAdvanceAbilityNI( uint NID, int _ID, Vector3 point, uint targetNID, bool ignoreSelectionCheck, uint _playerID, Ability.AbilityState _currentState, float _rndVal, ExtraAbilityData _extra)
	{
		if( _currentState == Ability.AbilityState.active )
		{
			UID t = AIWorld.Get().GetNID(NID);
		}
		
		// All arguments reach every client through RpcAdvanceAbilityNI unchanged.
		RpcAdvanceAbilityNI( NID,  _ID,  point,  targetNID, ignoreSelectionCheck, _playerID, _currentState, _rndVal, _extra );
	}
	
	[Command]
	public void CmdAdvanceAbilitySUID( uint NID, int _ID, Vector3 point, uint targetUID, bool ignoreSelectionCheck, uint _playerID, Ability.AbilityState _currentState, float _rndVal, ExtraAbilityData _extra)
	{
		if( _currentState == Ability.AbilityState.active )
		{
			UID t = AIWorld.Get().GetNID(NID);
		}
		
		// The SUID form relays the same way through RpcAdvanceAbilitySUID.
		RpcAdvanceAbilitySUID( NID,  _ID,  point,  targetUID, ignoreSelectionCheck, _playerID, _currentState, _rndVal, _extra );
	}

	//server
	[Command]
	public void CmdSyncPositionError( uint NID )
	{
		// This runs on the server when a client reports a position sync error. It aims the debug
		// camera at the entity, writes and dumps the entity's log, then slows the game to 0.001
		// speed.
		Debug.LogError("CmdSyncPositionError  nid: "+NID);
		
		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcAdvanceAbilitySUID cant find NID "+NID);
			return;
		}
		AIEntity aie = t.GetComponent<AIEntity>();
		Debug.LogError("CmdSyncPositionError  nid: "+NID+" aie "+aie);
		if( aie != null )
		{

			Manager.GetCamera().DebugLookAt(aie.transform.position );
 			aie.Log(" Client had a serverPos sync error nid: "+NID, 0);
			aie.DumpLog();

		}
		// The slowdown happens whenever the NID resolved, even if the object has no AIEntity. It
		// is skipped only when the NID is unknown.
		DebugOptions.Get().SetGameSpeed( 0.001f );
	}


	[ClientRpc]
	public void RpcAdvanceAbilityNI( uint NID, int _ID, Vector3 point, uint targetNID, bool ignoreSelectionCheck, uint _playerID, Ability.AbilityState _currentState, float _rndVal, ExtraAbilityData _extra)
	{

		// Order of steps: skip the sender, then resolve the entity, copy the random fail value,
		// resolve the ability and the target, and check the state. After that the advance is
		// deferred or applied. An unknown target drops the whole advance.
		if( isLocalPlayer )
			return;

		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcAdvanceAbilityNI cant find NID "+NID);
			return;
		}
		Abilities abilityObject = t.GetComponent<Abilities>();

		AIEntity aie = t.GetComponent<AIEntity>();
		if( aie != null )
		{
			// This is set before the Abilities check, so even an entity without Abilities receives
			// the sender's random fail value.
			aie.m_RandomFailValue = _rndVal;
		}

		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcAdvanceAbilityNI cant find Abilities "+NID);
			return;
		}
		
		Ability ability = abilityObject.GetAbility(_ID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcAdvanceAbilityNI cant find ability ID"+_ID);
			return;
		}

		// The target stays null when targetNID is 0, which makes this a point-only advance.
		Transform targt = null;
		if( targetNID != 0 )
		{

			UID targtTemp = AIWorld.Get().GetNID(targetNID);
			
			if( targtTemp == null )
			{
				if( DebugOptions.ms_DebugNetEnabled )
					Debug.LogError(abilityObject.transform+" RpcAdvanceAbilityNI cant find targetNID "+targetNID);
				return;
			}

			targt = targtTemp.transform;
		}

		if( ability.m_State != _currentState )
		{
			// This deferral does not set m_DelayedAdvanceAbility, so it never forces later
			// advances to wait.
			base.StartCoroutine(DelayedAdvanceAbility(abilityObject, ability, _extra, point, targt, ignoreSelectionCheck, _currentState));
			return;
		}

		// if I'm currently supposed to be ignoring other people HAVE TO DELAY the new commands
		if( targt && aie != null )
		{
			// Only targeted advances on an AIEntity can wait here. Untargeted advances are applied
			// at once even while input is ignored.
			if( aie.m_IgnoreInput || aie.m_IsIgnoringInput || m_DelayedAdvanceAbility != null) // if we've already delayed 1 ability, HOLD off on any other incoming ability commands INCASE we resolve in the wrong order, its safer
			{
				m_DelayedAdvanceAbility = this.StartCoroutine( DelayedAdvanceAbilityWhileIgnoreInput(aie, abilityObject, ability, _extra, point, targt, ignoreSelectionCheck, _currentState) );
				return;
			}

		}


		// Extra data is applied before the advance, as in the coroutines below.
		ability.ApplyExtraNetworkSpecificInfo( _extra );
		ability.AdvanceAbilityNet(point, targt, ignoreSelectionCheck);
	}
	/// <summary>
	/// Holds the handle of the latest input-ignore deferral. While it is non-null, any new targeted
	/// advance is deferred as well. It is cleared when DelayedAdvanceAbilityWhileIgnoreInput
	/// finishes.
	/// </summary>
	Coroutine m_DelayedAdvanceAbility = null;
	IEnumerator DelayedAdvanceAbility(  Abilities abs,  Ability _ability, ExtraAbilityData _extra, Vector3 _point, Transform _target, bool ignoreSelectionCheck, Ability.AbilityState _stateRequired )
	{
		// Waits two end-of-frame points so the local ability can reach the state the sender was
		// in. The state is then rechecked once, with no further retries.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();



		if( _ability.m_State != _stateRequired )
		{
			Debug.LogError (  abs.name+" RpcAdvanceAbility SKIPPED Because state mis match "+_ability+"ability.m_State != _currentState "+_ability.m_State+" "+_stateRequired +" target: "+_target);
			yield break;
		}

		// need to apply extra data BEFORE AdvanceAbility because sometimes extras get read just before activation/sucess, etc
		_ability.ApplyExtraNetworkSpecificInfo( _extra );
		_ability.AdvanceAbilityNet(_point, _target, ignoreSelectionCheck);
	}

	IEnumerator DelayedAdvanceAbilityWhileIgnoreInput(AIEntity aie, Abilities abs,  Ability _ability, ExtraAbilityData _extra, Vector3 _point, Transform _target, bool ignoreSelectionCheck, Ability.AbilityState _stateRequired )
	{
	

		// Waits one frame, then polls at each end of frame while the entity ignores input. The
		// count caps this at 500 yields, about 8 seconds at 60 fps.
		yield return new WaitForEndOfFrame();

		int count = 0;
		while( aie.m_IgnoreInput || aie.m_IsIgnoringInput)
		{
			if( count++ >= 500 )
				break;

			yield return new WaitForEndOfFrame();
		}
		
		// A timeout is only logged. The state check and the advance below still run.
		if( count >= 500 )
		{
			Debug.LogError (  aie+" Delayed Advanced Ability ignore input TIMEOUT"+_ability );
		}

		// A state mismatch after the wait drops the advance. The handle is still cleared below.
		if( _ability.m_State != _stateRequired )
		{
			Debug.LogError (  abs.name+" RpcAdvanceAbility SKIPPED while ignoreing input Because state mis match "+_ability+"ability.m_State != _currentState "+_ability.m_State+" "+_stateRequired +" target: "+_target);
		}
		else
		{
			// need to apply extra data BEFORE AdvanceAbility because sometimes extras get read just before activation/sucess, etc
			_ability.ApplyExtraNetworkSpecificInfo( _extra );
			_ability.AdvanceAbilityNet(_point, _target, ignoreSelectionCheck);
		}

		// Releases the hold so later targeted advances can be applied at once again.
		m_DelayedAdvanceAbility = null;
	}


	
	[ClientRpc]
	public void RpcAdvanceAbilitySUID( uint NID, int _ID, Vector3 point, uint targetSUID, bool ignoreSelectionCheck, uint _playerID, Ability.AbilityState _currentState , float _rndVal, ExtraAbilityData _extra)
	{
		// Unlike the NI form, this variant resolves the target through the static SUID table.
		if( isLocalPlayer )
			return;

		UID t = AIWorld.Get().GetNID(NID);
		
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcAdvanceAbilitySUID cant find NID "+NID);
			return;
		}
		Abilities abilityObject = t.GetComponent<Abilities>();

		AIEntity aie = t.GetComponent<AIEntity>();
		if( aie != null )
		{
			aie.m_RandomFailValue = _rndVal;
		}
		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcAdvanceAbilitySUID cant find Abilities "+NID);
			return;
		}
		
		Ability ability = abilityObject.GetAbility(_ID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcAdvanceAbilitySUID cant find ability ID"+_ID);
			return;
		}

		// A zero target advances at once. That path skips the state check, the extra data and the
		// input-ignore deferral used below.
		if( targetSUID == 0 )
		{
			ability.AdvanceAbilityNet(point, null, ignoreSelectionCheck);

			return;
		}

		UID targtCandidate = AIWorld.Get().GetSUID(targetSUID);
		
		if( targtCandidate == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcAdvanceAbilitySUID cant find targetSUID "+targetSUID + " abilitytarget: "+ability.m_Target);
			return;
		}
		Transform targt = targtCandidate.transform;

		// The state check comes after target resolution, so an unknown SUID drops the advance
		// before any deferral.
		if( ability.m_State != _currentState )
		{
			base.StartCoroutine(DelayedAdvanceAbility(abilityObject, ability, _extra, point, targt, ignoreSelectionCheck, _currentState ));
			return;
		}

		// if I'm currently supposed to be ignoring other people HAVE TO DELAY the new commands
		if( targt && aie != null )
		{
			if( aie.m_IgnoreInput || aie.m_IsIgnoringInput || m_DelayedAdvanceAbility != null) // if we've already delayed 1 ability, HOLD off on any other incoming ability commands INCASE we resolve in the wrong order, its safer
			{
				m_DelayedAdvanceAbility = this.StartCoroutine( DelayedAdvanceAbilityWhileIgnoreInput(aie, abilityObject, ability, _extra, point, targt, ignoreSelectionCheck, _currentState) );
				return;
			}
			
		}



		ability.ApplyExtraNetworkSpecificInfo( _extra );
		ability.AdvanceAbilityNet(point, targt, ignoreSelectionCheck);
	}
	#endregion

	#region CoverClientRpc
	[ClientRpc]
	public void RpcCreateNewCoverNode( int [] firstIndex, int groupIndex, FakeTransform [] _trans )
	{
		// NetworkServer.active is true on the server and host, which already hold these nodes.
		// Only pure clients apply the server's cover data.
		if( NetworkServer.active )
			return;
		CoverManager.Get().AddCoverNodesFromServer( firstIndex, groupIndex, _trans );
		
	}

	[ClientRpc]
	public void RpcRemoveCoverNodes( int [] indexs )
	{
		// Removal follows the same rule: only clients without an active server apply it.
		if( NetworkServer.active )
			return;
		CoverManager.Get().RemoveCoverNodesFromServer( indexs );

	}
	#endregion

	#region Cloak

	public void UpdateCloakState( uint NID, int abilityID, AbilityStealth.StealthState stealthState )
	{

		// The broadcast is sent only when SrNetworkManager.RemoteClient is false.
		if( !SrNetworkManager.RemoteClient)
			RpcUpdateCloakState( NID, abilityID, stealthState );
	}


	[ClientRpc]
	void RpcUpdateCloakState( uint nid, int abilityID, AbilityStealth.StealthState stealthState )
	{
		// There is no isLocalPlayer check here, so every client applies the new stealth state,
		// including the one that sent it.
		UID t = AIWorld.Get().GetNID(nid);
		if( t == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError("RpcUpdateCloakState cant find NID "+nid);
			return;
		}
		
		Abilities abilityObject = t.GetComponent<Abilities>();

		AIEntity aie = t.GetComponent<AIEntity>();

		if( abilityObject == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(t.transform+" RpcUpdateCloakState cant find Abilities "+nid);
			return;
		}
		
		Ability ability = abilityObject.GetAbility(abilityID);
		if( ability == null )
		{
			if( DebugOptions.ms_DebugNetEnabled )
				Debug.LogError(abilityObject.transform+" RpcUpdateCloakState cant find ability ID"+abilityID + " aie: "+aie.name);
			return;
		}
		
		// The ability stored under abilityID is expected to be an AbilityStealth, since the result
		// of the as-cast is used directly.
		AbilityStealth ability2 = ability as AbilityStealth;
		ability2.DoSetStealthState( stealthState );


	}
	#endregion

	#region CoverServerCmd
	[Command]
	public void CmdUpdateCoverNode( int _id, FakeTransform _fakeTrans, Vector3 _soPos, bool _valid, int _coverFlags, int _playerID )
	{

		// Updates sent for the server's own local player id are ignored.
		if( Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().m_PlayerID == _playerID )
			return;

		CoverNode cn = CoverManager.Get().GetCoverNode( _id );
		if( cn == null )
		{
			Debug.LogError(" Fake Cover Find Fail "+_id);
			return;
		}
		// Clears bit 0x2000000 in the incoming flags, so this path never sets that bit on the
		// server's node.
		_coverFlags &= ~0x2000000;


		cn.CopyFrom(_fakeTrans, _soPos, _valid, _coverFlags ) ;
	}
	#endregion

	#region UtilitiesServerCalls

	[Command]
	public void CmdTeleport( NetworkIdentity ni, Vector3 _pos, bool clearStack )
	{
		// The NetworkIdentity passed in must carry an AIEntity, whose RPC performs the teleport on
		// clients.
		ni.GetComponent<AIEntity>().RpcTeleport(_pos, clearStack);
	}


	[Command]
	void CmdIssueNewCommand(NetworkIdentity ni, CommandData cd)
	{

		// Relays the command unchanged. The sender has already converted its ids to network form.
		RpcNewCommand( ni, cd );
	}

	[ClientRpc]
	void RpcNewCommand(NetworkIdentity ni, CommandData cd)
	{
		// The RPC reaches every client, but only an instance with an active server goes on. There
		// the network ids are turned back into local ids and the command is run.
		if( !NetworkServer.active)
			return;

		// IssueNewCommand replaced m_UID with the entity's netId, so it is resolved as an NID
		// here.
		UID nui = GetNID(cd.m_UID );
		if( !nui )
		{
			Debug.LogWarningFormat("Could not find target for command {0}", cd.m_Command);
			return;
		}
		AIEntity ai = nui.GetComponent<AIEntity>();


		// Command gets translated from a standalone NetworkInstanceId to individual SUIDs and NIDs after it is received
		if (cd.m_TargetUID != 0 && ( cd.m_Flags & CommandFlags.TARGET_IS_INDEX) == 0 )
		{
			UID target = GetNID(cd.m_TargetUID);
			if( target == null )
			{
				Debug.LogError( " Failed to find NID "+cd.m_TargetUID+" for command "+cd.m_Command);
				cd.m_TargetUID = 0;
			}
			else
				cd.m_TargetUID = target.GetID();
		}
		else if( cd.m_TargetSUID != 0 && (cd.m_Flags & CommandFlags.TARGET_IS_INDEX) == 0 )
		{
			UID targetSUIDObj = GetSUID(cd.m_TargetSUID);
			if( targetSUIDObj == null )
			{
				Debug.LogError( " Failed to find SUID "+cd.m_TargetSUID+" for command "+cd.m_Command);
				cd.m_TargetUID = 0;
			}
			else
				cd.m_TargetUID = targetSUIDObj.GetID();
		}

		// QUEUED comes from holding LeftShift in IssueNewCommand. Without it the queue is cleared
		// and the command runs immediately.
		if ( (cd.m_Flags & CommandFlags.QUEUED ) != 0)
		{
			ai.QueueCommand(cd);
		}
		else
		{
			ai.ClearQueue();
			ai.ProcessCommand(cd, false);
		}

	}
	public void IssueNewCommand(CommandData cd)
	{
		// Holding LeftShift marks the command as queued rather than replacing current orders.
		if( Input.GetKey( KeyCode.LeftShift ) )
			cd.m_Flags |= CommandFlags.QUEUED;

		
		// The ids in cd are local UIDs at this point. They are converted to network form below.
		UID nui = GetUID(cd.m_UID );
		if( nui == null )
		{

			VelleZo.LogErrorSQL( " Issue new command couldnt find uid "+cd.m_UID+" exception avoided command  "+cd.m_Command +" ignored ");
			return;
		}
		AgentAI agent = nui.GetComponent<AgentAI>();
		if( agent )
		{
			if( !Manager.LocalPlayer.IsController( agent.GetClass() ) )	// Make sure I am allowed to control this agent ( cant fight for my mate's troops )
			{
				if( DebugOptions.ms_DebugNetEnabled )
					Debug.Log( "Excuting command on non-owned agent" );
				return;
			}
		}
		
		// An entity without a NetworkIdentity sends nothing at all.
		NetworkIdentity ni = nui.GetComponent<NetworkIdentity>();

		if( ni != null )
		{
			cd.m_UID = ni.netId.Value;

			// A target with a static unique id is sent as an SUID with m_TargetUID set to 0. For
			// example, an m_StaticUniqueID of 42 gives m_TargetSUID = 42, so the receiver takes
			// its SUID branch. Any other target is sent by netId, or as 0 if it has no
			// NetworkIdentity.
			if( cd.m_TargetUID != 0 && ( cd.m_Flags & CommandFlags.TARGET_IS_INDEX) == 0 )
			{
				UID target = GetUID(cd.m_TargetUID);

				if( target == null )
				{
					VelleZo.LogErrorSQL( " Issue new command couldnt find m_TargetUID "+cd.m_TargetUID+" exception avoided command "+cd.m_Command +" ignored ");
					return;
				}
				if( target.m_StaticUniqueID != 0 )	// We changed from NID to SUID
				{
					cd.m_TargetSUID = target.m_StaticUniqueID;
					cd.m_TargetUID = 0;
				}
				else							// just use the NID
				{

					NetworkIdentity nidTarget = target.GetComponent<NetworkIdentity>();
					cd.m_TargetSUID = 0;	// By default set to zero, because recipient will default to SUID if they receive it
					if( nidTarget == null )
					{
						Debug.LogError ( " Failed to find nidTarget "+target +" for command "+cd.m_Command );
						cd.m_TargetUID = 0;
					}
					else
						cd.m_TargetUID = nidTarget.netId.Value;
				}
			}

			CmdIssueNewCommand(ni, cd);
		}
	}

	#endregion

	#region Misc
	public void RPC_ProcessNewCommand( CommandData cd )
	{
		// This runs locally without any network step. It resolves cd.m_UID as a local UID and
		// expects that entity to exist and carry an AIEntity.
		AIEntity ai = GetUID(cd.m_UID).GetComponent<AIEntity>();

		if ( (cd.m_Flags & CommandFlags.QUEUED ) != 0)
		{
			ai.QueueCommand(cd);
		}
		else
		{
			ai.ClearQueue();
			ai.ProcessCommand(cd, false);
		}

	}

	void UNetVersion() {}


	#endregion
}
