/*
 * Two AI states built on a stack of child states. The giant mech state chases targets named by
 * stop-and-shoot messages, melees close ones on a cooldown, and walks back to where it was built
 * when idle or too far away. The headshot state runs to a point behind its target, fires one shot
 * once it is close, can see the target and the target faces away, and then ends. Each state
 * creates children with AddChild and learns of their end in OnChildComplete, which clears the
 * matching field. Update and HandleMessage therefore decide what is running purely by null checks
 * on those fields.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AI;
using System;

/// <summary>
/// Server-side behaviour for the mech, driven by messages and a periodic timer check in Update.
/// </summary>
public class StateGiantMechAI : State
{
	GiantMechAI m_Mech;
	GoToTransform m_GotoTransform = null;
	StateMeleeAttack m_Melee = null;
	Shoot m_Shoot = null;
	StateReload m_Reload = null;
	float m_InCombatWas = 0.0f;
	float m_TimeOutIn = 0.0f;
	public bool m_DidShoot = false;
	Transform m_TargetUI = null;
	/// <summary>
	/// Position captured in the constructor; every return walk targets it.
	/// </summary>
	Vector3	m_Home;
	/// <summary>
	/// Countdown in seconds. When it expires, Update checks the home distance and rearms it to 1
	/// second. OnChildComplete sets it to 3 seconds, or to 10 after a return walk.
	/// </summary>
	float	m_Timer;
	GoToPoint	m_GotoHome = null;
	/// <summary>
	/// Time the latest return walk began. For 5 seconds afterwards, stop-and-shoot requests are
	/// ignored.
	/// </summary>
	float	m_TimeReturnHome = 0.0f;

	/// <summary>
	/// Time the last melee began. Because it starts at 0, no melee can start within the first 11.7
	/// seconds after level load.
	/// </summary>
	float m_MeleeTime = 0.0f;
	
	public StateGiantMechAI(GiantMechAI _owner) : base(_owner.transform, false, 0.0f)
	{
		// Only the server announces the state to clients. m_Networked records this so
		// RecreateState resends only for server-created states.
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStateGiantMechAI( m_NID );
			m_Networked = true;
		}

		m_Mech = _owner;
		m_Home = _owner.transform.position;
	}

    /// <summary>
    /// Re-sends the same announcement made in the constructor, under the same condition.
    /// </summary>
    public override void RecreateState()
    {
        if (NetworkServer.active && m_Networked)
        {
            m_AIEntity.CallRpcIDStateGiantMechAI(m_NID);
        }
    }
	
	/// <summary>
	/// Reacts to a stop-and-shoot request by meleeing, keeping, replacing or starting a chase
	/// toward the message's cause.
	/// </summary>
	public override bool		HandleMessage( Message _msg )
	{

		EventMessageType type = _msg.m_Type;
		switch (type)
		{			
            case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
			{
				// A running melee blocks any new target.
				if( m_Melee != null )
				{
					return true;
				}

				if( m_GotoHome != null )
				{
					if((Time.timeSinceLevelLoad - m_TimeReturnHome) < 5.0f)
					{
						return true;
					}
				}


				AIEntity target = _msg.m_Cause.GetComponent<AIEntity>();

				Vector3 diff = target.transform.position - m_Owner.position;
				// This is the plain distance, not a squared one, so a target 6 units away passes
				// the 7-unit melee check.
				float	sqrMag = diff.magnitude;
				if( sqrMag < 7.0f )
				{
					// only if cooldown elapsed start melee
					if((Time.timeSinceLevelLoad - m_MeleeTime) > 11.7f)
					{
						m_MeleeTime = Time.timeSinceLevelLoad;
						AddChild( m_Melee = new StateMeleeAttack( m_Owner, target, 300.0f ), true );
					}

					return true;
				}

				if( m_GotoTransform != null )
				{
					if( m_GotoTransform.m_Target == target.transform )
					{
						// ok old and new are the same
						return true;
					}
					else
					{
						// A different target stops the old chase; the new one replaces it below.
						m_GotoTransform.ForceStop( false );
					}
				}

				if( m_GotoHome == null )
				{
					m_GotoTransform = new GoToTransform(m_Owner, m_Mech.m_Locomotion, target.transform, 5.0f, 5.0f, Vector3.zero, MoveType.WALK, true, true, 0.0f);
					AddChild(m_GotoTransform, true);
				}


				return false;
			}
		}
		return false;
	}

    public override string ExtraDebugInfo()
    {
        Weapon weapon = m_AIEntity.GetWeapon();
        if (weapon != null)
        {
        }
        return string.Empty;
    }


	public override void OnReplaced(State _state) 
	{

	}
	public override void OnPush() 
	{

	}
	/// <summary>
	/// Drops references held by the state once it leaves the stack.
	/// </summary>
	protected override void DoPop()
	{
		m_GotoTransform = null;
		m_Mech = null;

		m_Shoot = null;
		m_Reload = null;
		m_Owner = null;
	}

	/// <summary>
	/// A GiantMechAI reloads directly; any other entity gets a StateReload child tracked in
	/// m_Reload.
	/// </summary>
	void	Reload()
	{
		if( m_AIEntity is GiantMechAI )
		{
			m_AIEntity.Reload();
		}
		else
		{
			AddChild( m_Reload = new StateReload(m_Owner,null), true );
		}		
	}

	/// <summary>
	/// Every completed child delays the next timer check by 3 seconds. Finishing the return walk
	/// delays it by 10 seconds, so the mech stays home for a while.
	/// </summary>
	public override void OnChildComplete(State _state) 
	{
		m_Timer = 3.0f;

		if (_state == m_GotoTransform)
		{
			m_GotoTransform = null;
			return;
		}

		if (_state == m_GotoHome)
		{
			m_GotoHome = null;
			m_Timer = 10.0f;
		}

		if( _state == m_Melee )
		{
			m_Melee = null;
			return;
		}
	}

	
	/// <summary>
	/// On a pure client this returns immediately, so only the server moves the mech.
	/// </summary>
	public override bool Update()
	{
        // Disengage our AI if client and not server
        if (NetworkClient.active && !NetworkServer.active)
            return true;	

		m_Timer -= Time.deltaTime;

		if( m_Timer < 0.0f )
		{
			m_Timer = 1.0f;
			// With nothing running, the mech walks home if it is more than 2 units from m_Home.
			// For example, 2.5 units away starts a GoToPoint.
			if( !HasChildren() )
			{
				// if we have nothing to do then go home if we are too far away
				Vector3 dif = m_Owner.position - m_Home;
				if( dif.magnitude > 2.0f )
				{
					AddChild( m_GotoHome = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_Home, 1.0f, MoveType.WALK, false, true), true );				
					m_TimeReturnHome = Time.timeSinceLevelLoad;
				}
			}
			else if( m_GotoHome == null )
			{
				// we could be doong some melee or shooting and we are actually following him
				// go home if we are hanging
				if( m_GotoTransform != null )
				{
					// While children run and no return walk exists, each timer expiry stops the
					// chase. A chase therefore lasts only until the next expiry, while a melee
					// child keeps running.
					m_GotoTransform.ForceStop( false );
				}

				Vector3 dif = m_Owner.position - m_Home;
				// Beyond the owner's wander radius, a return walk starts alongside whatever child
				// is still running.
				if( dif.magnitude > m_Mech.m_WanderRadius )
				{
					AddChild( m_GotoHome = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_Home, 1.0f, MoveType.WALK, false, true), true );				
					m_TimeReturnHome = Time.timeSinceLevelLoad;
				}

			}

		}
		
		return true;
	}

}

/// <summary>
/// Sneaks up behind a target and kills it with one forced hit. It aborts when spotted, shot,
/// blocked or told to stop.
/// </summary>
public class StateGotoAndHeadShot : State
{
    public UID m_Target;
	/// <summary>
	/// The target's AIEntity. It is used for the target's line-of-sight check and facing; when it
	/// is null, Update exits.
	/// </summary>
	AIEntity m_TargetAIE = null;

	State m_GotoPoint = null;	
	Shoot m_Shoot = null;
	StateReload m_Reload = null;
	/// <summary>
	/// In-combat blend value from before OnPush, restored in DoPop for non-controllable entities.
	/// </summary>
	float m_InCombatWas = 0.0f;
	/// <summary>
	/// Grace countdown after the target dies. A value of 0 or less means none is running.
	/// </summary>
	float m_TimeOutIn = 0.0f;
	/// <summary>
	/// Set when the shot is pushed; after that, a finished approach is not restarted.
	/// </summary>
	public bool m_DidShoot = false;
	/// <summary>
	/// Marker effect spawned on the target and parented to it, so it follows the target.
	/// </summary>
	Transform m_TargetUI = null;


    public StateGotoAndHeadShot(Transform _owner, UID _target) : base(_owner, false, 0.0f)
    {
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStateGotoAndHeadShot( m_NID, _target==null?0:_target.GetNID() );
			m_Networked = true;
		}

        // Spawns the marker at the target, plays "Enter" and queues "Loop".
        Transform template = Manager.GetEffectManager().GetTemplate(EffectManager.EffectID.HeadShotTarget);
		m_TargetUI = TrashMan.spawn( template, _target.transform.position, _target.transform.rotation );
        m_TargetAIE = _target.GetComponent<AIEntity>();

		if (m_TargetUI != null)
		{
			m_TargetUI.SetParent(_target.transform);

			m_TargetUI.GetComponent<Animation>().Play("Enter");
			m_TargetUI.GetComponent<Animation>().PlayQueued("Loop");
		}

		m_Target = _target;

		if (m_Target.transform == m_Owner)
		{
			Debug.LogError ("trying to shoot self");
		}

		SetTaskImportance(1.0f);

		if( m_AIEntity.GetBestWeapon() == null )
		{
			Debug.LogError( m_Owner.name + " has no Weapon but is in goto and kill state" );
		}

    }

	/// <summary>
	/// Most interruptions call ForceStop. Shots and squad or mech notices are absorbed with true,
	/// and unlisted messages return false.
	/// </summary>
	public override bool		HandleMessage( Message _msg )
	{

		EventMessageType type = _msg.m_Type;
		switch (type)
		{			
			case EventMessageType.BEEN_SHOT:
				ForceStop( false );
				return false;
			case EventMessageType.SHOT_FIRED:
			case EventMessageType.PERSON_SHOT:
				return true;
			// Only the target's own death stops the state. It also clears m_Target, so Update
			// takes the target-gone path.
			case EventMessageType.PERSON_KILLED:
				if( m_Target != null )
				{
					if( _msg.m_Source == m_Target.transform )
					{
					   if (DebugOptions.ms_DebugNetEnabled)
						{
							m_AIEntity.NetLog ( GetName() + " force stop person killed ");
						}
						ForceStop( false );
						m_Target = null;
					}
				}
				return true;
			case EventMessageType.ACTION_STOP:
			{
				if (DebugOptions.ms_DebugNetEnabled)
				{
					m_AIEntity.NetLog ( GetName() + " force stop action stop ");
				}
				ForceStop( false );
				return false;
			}
			case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
			{
				if (DebugOptions.ms_DebugNetEnabled)
				{
					m_AIEntity.NetLog ( GetName() + " force stop ACTION_SHOOT_AT_TRANSFORM ");
				}
				ForceStop( false );
				return true;
			}

			case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
			case EventMessageType.ACTION_DOOR_NEEDS_POWER:
			{
				if( DebugOptions.ms_DebugEnabled )
				{					
					Log( m_Owner.name + "goto headshot HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR");
				}
				ForceStop( false );
				return false;
			}
			case EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT:
			case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
			{
				return true;
			}
			// The target going stealthy breaks the approach.
			case EventMessageType.STEALTH_ON:
				if( _msg.m_Source == m_Target.transform )
				{
					if (DebugOptions.ms_DebugNetEnabled)
					{
						m_AIEntity.NetLog ( GetName() + " force stop STEALTH_ON ");
					}
					ForceStop( false );
					return false;
				}
				break;

			default:
				break;
		}
		return false;
	}

    /// <summary>
    /// Builds a debug line with the weapon's hit and miss counts, health percentage against a
    /// bravery threshold, and the target.
    /// </summary>
    public override string ExtraDebugInfo()
    {
        Weapon weapon = m_AIEntity.GetWeapon();
        if (weapon != null)
        {
            return "m_BulletsMissed " + weapon.BulletsMissed + " m_BulletsHit " + weapon.BulletsHit + " health perc: " + m_Owner.GetComponent<Health>().GetHealthPercentage(true) + " < ? " + (1.0f - m_AIEntity.m_Stats.m_Bravery ) + " extra debug  target " + m_Target;
        }
        return string.Empty;
    }


	public override void OnReplaced(State _state) 
	{

	}
	/// <summary>
	/// Sets cover animation state 5, halts movement and blends in-combat to 1, keeping the previous
	/// value. Entities that are not civilians and belong to a squad warn their squad.
	/// </summary>
	public override void OnPush() 
	{
		m_AIEntity.SetAnimValueInt( AIEntity.m_APcoverState, 5, false );
		m_AIEntity.m_Locomotion.Stop( true, null, false );

		m_InCombatWas = m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.25f, 0.0f);
		if (DebugOptions.ms_DebugEnabled) {
			Log (" InCombat was " + m_InCombatWas);
		}

		if ( !(m_AIEntity is CivilianAI) && m_AIEntity.m_SquadID != 0)
		{
			AIWorld.Get().AddMessage( Message.CreateMessageToSquad( EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT, m_Owner, m_Target.transform, m_AIEntity.m_SquadID, 80.0f, 0.9f, false ) );
		}

	}
	/// <summary>
	/// Plays "Exit" on the marker and despawns it 2 seconds later so the animation can finish. Also
	/// clears the forced-hit flag set when shooting.
	/// </summary>
	protected override void DoPop()
	{
		if (m_TargetUI != null)
		{
			m_TargetUI.GetComponent<Animation>().Play("Exit");

			TrashMan.despawnAfterDelay(m_TargetUI.gameObject, 2.0f);
		}

		if( m_AIEntity.GetWeapon() != null )
		{
			m_AIEntity.GetWeapon().m_NextBulletHits = false;
		}
		m_AIEntity.SetAnimValueInt( AIEntity.m_APcoverState, 0, false );
		if (m_InCombatWas == 0.0f) {
			m_AIEntity.ClearAim ();
		}

		// Controllable entities blend in-combat to 0; others get back the value recorded in
		// OnPush.
		if (m_AIEntity.m_IsControllable) {

			m_AIEntity.AddAnimBlend (AIEntity.m_APInCombat, 0.0f, 0.25f, 3.0f);
		} else {

			m_AIEntity.AddAnimBlend (AIEntity.m_APInCombat, m_InCombatWas, 0.25f, 0.0f);
		}



		

        if (m_AIEntity == null)
        {
            Debug.LogError(" m_AIEntity=null");
        }

		m_Target = null;
		m_AIEntity.ClearAim();

		m_GotoPoint = null;

		m_Shoot = null;
		m_Reload = null;
		m_Owner = null;
	}

	void	Reload()
	{
		if( m_AIEntity is GiantMechAI )
		{
			m_AIEntity.Reload();
		}
		else
		{
			AddChild( m_Reload = new StateReload(m_Owner,null), true );
		}		
	}

	/// <summary>
	/// A finished approach restarts with the same back offset until a shot has been pushed. A
	/// finished shot either reloads or ends the state, so only one shot is fired.
	/// </summary>
	public override void OnChildComplete(State _state) 
	{

		if (_state == m_GotoPoint)
		{
			Vector3 displacement = Vector3.back * 3.0f;

			if (m_DidShoot == false) {
				AddChild (m_GotoPoint = new GoToTransform (m_Owner, m_AIEntity.m_Locomotion, m_Target.transform, 0.5f, 3.0f, displacement, MoveType.RUN, true, false, 0.0f), true);
			}

			return;
		}
		if (_state == m_Reload)
		{
			m_Reload = null;
			return;
		}
		if (_state == m_Shoot)
		{
			if( m_Shoot.m_Reload )
			{
				Reload();
			}
			else
			{
				if (DebugOptions.ms_DebugNetEnabled)
				{
					m_AIEntity.NetLog ( GetName() + " OnChildComplete shoot finished ");
				}
				ForceStop( false );

			}
			m_Shoot = null;
			return;
		}
	}

	/// <summary>
	/// Runs nothing while any StateBasicInteraction exists among the descendants.
	/// </summary>
	public override bool Update()
	{
		if (OKToExit() == false) {
            return true;
        }
			

		if (m_TargetAIE == null) {
			if (DebugOptions.ms_DebugNetEnabled)
			{
				m_AIEntity.NetLog ( GetName() + " Exit target null ");
			}
			if( OKToExit() )
			{
				return false;
			}
			return true;
		}


		if (m_TimeOutIn > 0.0f) {
			m_TimeOutIn -= Time.deltaTime;
			if (m_TimeOutIn < 0.0f) {
				if (DebugOptions.ms_DebugNetEnabled)
				{
					m_AIEntity.NetLog ( GetName() + " Exit time out ");
				}

				if( OKToExit() )
				{
					return false;
				}
				m_TimeOutIn = 0.001f; // always leave it bigger than 0.0f
				return true;
			}
		}

		// if gone then die down and go back to idle
		if ( (m_Target == null) || m_Target.m_Dead || !m_Target.m_Concious || m_Target.m_IgnoreMe) {

			if( !OKToExit() )
			{
				return true;
			}

			m_AIEntity.m_Locomotion.Stop( true, null, false );

			if (DebugOptions.ms_DebugEnabled) {
				Log (" end GotoAndKill target dead");
			}

			// A null target, or a dead or unconscious one when the entity is not controllable,
			// starts a 5–10 second grace. For example, Random.value 0.4 gives 7 seconds. Other
			// cases, such as an ignored target, exit at once.
			if ((m_Target == null)||((m_Target.m_Dead || !m_Target.m_Concious)&&!m_AIEntity.m_IsControllable)) {

				if (m_TimeOutIn <= 0.0f) {
					m_TimeOutIn = 5.0f + (UnityEngine.Random.value * 5.0f);
				}
			} else {

				if (DebugOptions.ms_DebugNetEnabled)
				{
					m_AIEntity.NetLog ( GetName() + " Exit target dead or null ");
				}

				return false;
			}
		}

		if (m_Reload != null ) {
			return true;
		} else {

			bool	ray = true;

			float	shootCheckHeight = 4.0f;
			if( m_Shoot == null )
			{
				// abort if the target can see us
				if (m_TargetAIE.HasLOS(m_Owner, 20.0f, 72.0f * Mathf.Deg2Rad, false, ray, true, false)) {
					if (DebugOptions.ms_DebugNetEnabled)
					{
						m_AIEntity.NetLog ( GetName() + " Exit target los failed ");
					}
					if( OKToExit() )
					{
						return false;
					}
					return true;
				}
				
				// if we are very close just kill
				Vector3 diff = m_Target.transform.position - m_Owner.position;
				// This is the plain distance; under 6 units the state tries to shoot.
				float	sqrMag = diff.magnitude;
				bool 	shoot = false;
				
				if (sqrMag < 6.0f)
				{
					// only when really close to really see him
					bool	hasLos = m_AIEntity.HasLOS(m_Target.transform, shootCheckHeight, 360.0f * Mathf.Deg2Rad, false, ray, true, false);
					if (hasLos)
					{
						diff = (m_Target.transform.position - m_Owner.position);
						diff.y = 0.0f;
						diff.Normalize();						
						
						Vector3 tgt = m_TargetAIE?m_TargetAIE.LookForward:m_Target.transform.forward;
						float dot = Vector3.Dot( diff, tgt);
						// diff points from us to the target. A positive dot product means the
						// target faces away from us. For example, with us at the origin and the
						// target at (0,0,4) facing +z, the dot is 1 and the state shoots.
						if (dot > 0.0f )
						{
							shoot = true;
						}
						else
						{
							if( DebugOptions.ms_DebugEnabled )
							{
								Log( GetName() + " stop because hasLos but dot<1.0f " + dot );
							}

							ForceStop( false );
						}
					}
					else if (sqrMag < 0.2f) {
						
						if( DebugOptions.ms_DebugEnabled )
						{
							Log( GetName() + " stop because enemyDist<0.2f" + sqrMag );
						}
						return false;
					}
				}
				
				// Stops the approach hard, draws the weapon, forces the next bullet to hit and
				// pushes a single shot.
				if (shoot)
				{
					if (m_GotoPoint != null)
					{
						m_GotoPoint.ForceStop(false);
						m_AIEntity.m_Locomotion.SetEmergencyStop();
					}
					
					if( DebugOptions.ms_DebugEnabled )
					{
						Log( "StateGotoAndKill Push Shoot and stop goto ?" + m_GotoPoint );
					}
					m_AIEntity.GetWeaponOut( true );
					m_AIEntity.GetWeapon().m_NextBulletHits = true;
					m_Shoot = new Shoot(m_AIEntity.transform, m_Target.transform, m_AIEntity.GetWeapon(), false, 0.0f, 0.0f, 1, true, -1.0f);
					m_Shoot.m_AddToBattle = false;
					m_DidShoot = true;
					AddChild(m_Shoot, true);
					m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.1f, 0.0f);
					m_AIEntity.SetAnimValueInt( AIEntity.m_APcoverState, 0, false );
				}
				else if (m_GotoPoint == null)  {
					// distance going in
					Vector3 displacement = Vector3.back * 3.0f;					
					AddChild(m_GotoPoint = new GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Target.transform, 0.5f, 3.0f, displacement, MoveType.RUN, true, false, 0.0f), true);
					
				}
			}
			else
			{
				// While the shot runs, the in-combat blend is held at 1.
				m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1.0f, 0.1f, 0.0f);
			}
		}

		return true;
	}

	/// <summary>
	/// Exit is allowed only when no StateBasicInteraction is found, searching with FindChild's true
	/// argument.
	/// </summary>
	private bool	OKToExit()
	{
		if( FindChild( typeof(StateBasicInteraction), true ) != null )
		{
			return false;
		}
		return true;
	}

}
