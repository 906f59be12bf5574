/*
 * An AI combat state that hunts one target entity and, on each update, picks between melee,
 * shooting through a Shoot child, moving through a GoToPoint child, reloading, or a cover search.
 * The constructor registers the entity in the battle list, records its crouch pose and last-seen
 * info, and raises the target's attacker count. Retargeting and DoPop lower that count again. On
 * the server the state is mirrored to clients by RPC, and pure clients skip the decision logic.
 * Children report back through OnChildComplete, which clears the matching field so Update can
 * create a fresh one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateGotoAndKill : State
{
    /// <summary>
    /// Lets the state move toward a target. Controllable entities also need m_CanMoveTarget to
    /// equal the current target before they move or melee.
    /// </summary>
    private bool m_CanMove = true;
    public UID m_GotoAndKillTarget;
    /// <summary>
    /// Accumulates frame time. It starts between 1 and 1.3, so the first Update already passes the
    /// one-second check. For example, 1.15 plus a 0.02 frame gives 1.17, which leaves 0.17 after
    /// subtracting 1.
    /// </summary>
    private float m_UpdateTimer = 0f;
    private GoToPoint m_GotoPoint = null;
    private Shoot m_Shoot = null;
    private StateReload m_Reload;
    /// <summary>
    /// The InCombat blend value returned when OnPush raises it to 1. DoPop restores it, and a value
    /// of 0 also makes DoPop clear the aim first.
    /// </summary>
    float m_InCombatWas = 0f;
    /// <summary>
    /// Where and when the target was last seen. This is either the faction's shared record or a
    /// private instance when only the current target is chased. It can be null until a faction
    /// lookup succeeds.
    /// </summary>
    LastSeenInfo m_LastSeen = null;
    /// <summary>
    /// Grows only on frames with no last-seen info. After 10 seconds Update ends the state.
    /// </summary>
    float m_NoSeenTimer = 0f;
    /// <summary>
    /// Countdown that throttles the nearby-enemy scan to once per second while last-seen info is
    /// missing.
    /// </summary>
    float m_TimerForRayCast = 0f;
    /// <summary>
    /// Together with m_PreviousPos0 and m_CountPrev, this records the owner's position each time it
    /// has moved more than 6 units (squared distance 36) from the last recorded point.
    /// </summary>
    public Vector3 m_PreviousPos1;
    public Vector3 m_PreviousPos0=Vector3.zero;
    public int m_CountPrev = 0;
    /// <summary>
    /// Throttles cover searches to once per second. It keeps growing between triggers, so the first
    /// triggering frame after a quiet spell searches at once.
    /// </summary>
    float m_CheckForCoverTimer = 0f;
	/// <summary>
	/// Time of the last melee. Another melee needs more than 5 seconds to have passed.
	/// </summary>
	float m_TimeLastMelee=0f;
    /// <summary>
    /// Counts cover searches. It is only reported in ExtraDebugInfo.
    /// </summary>
    public int m_FindCoverCount = 0;
    /// <summary>
    /// Linger countdown, started at 5 to 10 seconds after the target is lost. Update ends the state
    /// when it drops below zero.
    /// </summary>
    float m_TimeOutIn = 0f;
    /// <summary>
    /// The transform the entity is allowed to move toward. It is null when movement was not allowed
    /// at construction.
    /// </summary>
    private Transform m_CanMoveTarget = null;
    /// <summary>
    /// Cover node found by ConsiderLookingForCover, stored just before the state force-stops under
    /// a StateCoverCombat parent.
    /// </summary>
    public CoverNode m_UseCoverNode = null;
    /// <summary>
    /// Crouch value at construction, restored on pop or replace. While true, it also blocks melee
    /// and the cover check.
    /// </summary>
    private bool m_OldCrouch;
    bool m_OnlyCurrentTarget = false;
    /// <summary>
    /// No new Shoot child is created before this time. It is set by ACTION_STOP_SHOOT and pushed 4
    /// seconds ahead on every Shoot creation.
    /// </summary>
    float m_NoShootUntil = 0f;
    public StateGotoAndKill(Transform _owner, UID _target,bool _onlyThisTarget, bool _canMove)
        : base(_owner, false, 0)
    {              
        // The server broadcasts the construction arguments with the target's SNID, or 0 when there
        // is no target, so clients build the same state. m_Networked lets RecreateState resend
        // them later.
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateGotoAndKill(m_NID, _target ? _target.GetSNID() : 0, _onlyThisTarget, _canMove);
            m_Networked = true;
        }
        m_OnlyCurrentTarget = _onlyThisTarget;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" StateGotoAndKill target " + _target);
        }


        Battles.Get().Add(m_AIEntity);
        // Flying drones are not asked for a crouch value, so m_OldCrouch stays false for them.
        if (!(m_AIEntity is FlyingDroneAI))
        {
            m_OldCrouch = m_AIEntity.GetAnimValueBool(AIEntity.m_APCrouch);
        }
        if (m_AIEntity is GiantMechAI)
        {
            Debug.LogError("giant mech ai pushes gotoandkill");
        }
        // Controllable entities first write this target into their faction's last-seen record, so
        // the lookup below can find it.
        if (m_AIEntity.m_IsControllable)
        {
            FactionManager.GetFaction(m_AIEntity.m_Group).SetLastSeenEnemyPosition(m_AIEntity,_target);
        }
        // Single-target mode starts private tracking of the target. Otherwise the faction record
        // is used, which may be null; Update then retries the lookup and delays its first scan by
        // one second.
        if (m_OnlyCurrentTarget)
        {
            m_LastSeen = new LastSeenInfo( _target);
        }
        else
        { 
        m_LastSeen = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenInfoForID(_target.GetID());
        m_TimerForRayCast = 1f;
        }
        if (DebugOptions.ms_DebugEnabled && m_LastSeen != null)
        {
            Log(" StateGotoAndKill target " + _target + " last seen pos " + m_LastSeen.m_LastSeenPos + " age "+(Time.timeSinceLevelLoad-m_LastSeen.m_LastSeenTime));
        }
        m_GotoAndKillTarget = _target;
        if (m_GotoAndKillTarget.transform == m_Owner)
        {
            Debug.LogError("trying to shoot self");
        }
        // A random offset of up to 0.3 seconds staggers the once-per-second checks between
        // entities pushed on the same frame.
        m_UpdateTimer = 1f + Random.Range(0f, 0.3f);
        m_AIEntity.GetWeaponOut(true);
        // Each increment here must be matched by a decrement: on PERSON_KILLED, on retargeting, or
        // in DoPop.
        if (m_GotoAndKillTarget.GetComponent<AIEntity>() != null)
        {
            m_GotoAndKillTarget.GetComponent<AIEntity>().m_AttackersCount++;
        }
        SetTaskImportance(1f);
        if (m_AIEntity.GetBestWeapon() == null)
        {
            Debug.LogError(m_Owner.name + " has no Weapon but is in goto and kill state");
        }
        m_CheckForCoverTimer = 1f;

        // With movement disallowed, m_CanMoveTarget is null, so a controllable entity never
        // approaches or melees until SetCanMove grants a target.
        m_CanMove = _canMove;
        if (m_CanMove)
        {
            m_CanMoveTarget = m_GotoAndKillTarget.transform;
        }
        else
        {
            m_CanMoveTarget = null;
        }
    }
    /// <summary>
    /// Updates the movement permission. Local calls broadcast the change by RPC. Calls made with
    /// _fromNet true apply the received value without sending it back out.
    /// </summary>
    public void SetCanMove(bool _canMove,UID _CanMoveTarget,bool _fromNet)
    {
		if(DebugOptions.ms_DebugEnabled)
		{
			Log("  set m_CanMove "+_canMove+" _fromNet "+_fromNet);
		}
        if (!_fromNet)
        {
            m_AIEntity.CallRpcIDUpdateStateGotoAndKill(m_NID, _canMove, _CanMoveTarget ? _CanMoveTarget.GetSNID() : 0);
        }

        m_CanMove = _canMove;
        m_CanMoveTarget = _CanMoveTarget.transform;
    }
    /// <summary>
    /// Resends the construction RPC with the current target and flags, but only for a state the
    /// server networked when it was built.
    /// </summary>
    public override void RecreateState()
    {
        if (NetworkServer.active && m_Networked)
        {
            m_AIEntity.CallRpcIDStateGotoAndKill(m_NID, m_GotoAndKillTarget ? m_GotoAndKillTarget.GetSNID() : 0, m_OnlyCurrentTarget,m_CanMove);
        }
    }
	/// <summary>
	/// Shooting and squad messages are absorbed by returning true, and the state carries on. Stop,
	/// put-away and target-stealth messages force-stop the state and return false. Any type not
	/// listed also returns false.
	/// </summary>
	public  override bool HandleMessage(Message _msg)
	{
		
		switch(_msg.m_Type)
		{
		case EventMessageType.SHOT_FIRED:
		{
			return true;
		}
		case EventMessageType.PERSON_SHOT:
		{
			return true;
		}
		case EventMessageType.BEEN_SHOT:
		{		
			return true;
		}
		case EventMessageType.PERSON_KILLED:
		{	
			// Only the death of the current target matters. Its attacker count is released and the
			// target cleared, so the next Update sees a null target and starts lingering.
			if(m_GotoAndKillTarget!=null && _msg.m_Source==m_GotoAndKillTarget.transform)
			{
				if(m_GotoAndKillTarget.GetComponent<AIEntity>()!=null)
				{
					m_GotoAndKillTarget.GetComponent<AIEntity>().m_AttackersCount--;
				}
				m_GotoAndKillTarget = null;
				
			}
			
			return true;
		}
        case EventMessageType.ACTION_STOP:
            {
                ForceStop(false);
                return false;
            }
        // If the current target turns stealthy, the state stops. Stealth from any other source
        // falls through to false.
        case EventMessageType.STEALTH_ON:
            {
                if (m_GotoAndKillTarget != null && _msg.m_Source == m_GotoAndKillTarget.transform)
                {
                    ForceStop(false);
                    return false;
                }
                break;
            }
        // The sender becomes the target, and movement toward it is allowed and broadcast. On a
        // real change, the current approach is stopped, the attacker count moves from the old
        // target to the new one, and any running Shoot is redirected. Non-controllable entities
        // switch to private tracking of the new target.
        case EventMessageType.DRAW_FIRE:
        case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
            {
                UID _CanMoveTarget = _msg.m_Source.GetComponent<UID>();
                SetCanMove(true, _CanMoveTarget,false);
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("  set m_CanMove true because message: "+_msg.m_Type);
                }
                // When the sender is already the target, only the movement permission changes.
                if(_CanMoveTarget!=m_GotoAndKillTarget)
                {
                    if (m_GotoPoint != null)
                    {
                        m_GotoPoint.ForceStop(false);
                    }
                    if (m_GotoAndKillTarget != null && m_GotoAndKillTarget.GetComponent<AIEntity>() != null)
                    {
                        m_GotoAndKillTarget.GetComponent<AIEntity>().m_AttackersCount--;
                    }
                    m_GotoAndKillTarget = _msg.m_Source.GetComponent<UID>();
                    if (m_GotoAndKillTarget.GetComponent<AIEntity>() != null)
                    {
                        m_GotoAndKillTarget.GetComponent<AIEntity>().m_AttackersCount++;
                    }
                    if (m_GotoAndKillTarget.transform == m_Owner)
                    {
                        Debug.LogError("trying to shoot self b");
                    }
                    if (m_Shoot != null)
                    {
                        m_Shoot.ChangeTarget(_msg.m_Source);
                    }
                    if (!m_AIEntity.m_IsControllable)
                    {
                        m_OnlyCurrentTarget = true;
                        m_LastSeen = new LastSeenInfo(m_GotoAndKillTarget);
                    }
                }
                return true;
            }
        case EventMessageType.ACTION_PUT_WEAPON_AWAY:
            {
                ForceStop(false);

                return false;
            }
        case EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT:
            {
                return true;
            }
            case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
                {
              
                    return true;
                }

            case EventMessageType.ACTION_STOP_SHOOT:
                {
                    // The message radius is used here as a number of seconds. For example, at time
                    // 30 with radius 5, no new Shoot child is created before 35.
                    m_NoShootUntil = Time.timeSinceLevelLoad + _msg.m_Radius;
                    return true;
                }
        }
		return false;	
	}
    /// <summary>
    /// Builds a debug line from hit and miss counts, health percentage, a bravery-based threshold,
    /// the cover timer and the target. The counts appear only when a weapon is out.
    /// </summary>
    public override string ExtraDebugInfo()
    {
        Weapon w = m_AIEntity.GetWeapon();
        if (w!=null)
        {
            return "m_BulletsMissed " + w.BulletsMissed + " m_BulletsHit " + w.BulletsHit + " health perc: " + m_Owner.GetComponent<Health>().GetHealthPercentage(true) + " < ? " + (1f - m_AIEntity.m_Stats.m_Bravery) + " m_CheckForCoverTimer " + m_CheckForCoverTimer+ " extra debug "+m_FindCoverCount+ " target "+m_GotoAndKillTarget;
        }
        return  " health perc: " + m_Owner.GetComponent<Health>().GetHealthPercentage(true) + " < ? " + (1f - m_AIEntity.m_Stats.m_Bravery) + " m_CheckForCoverTimer " + m_CheckForCoverTimer+ " target "+m_GotoAndKillTarget;
    }
    /// <summary>
    /// Restores the original crouch value when another state replaces this one, unless the entity
    /// cannot move.
    /// </summary>
    public override void OnReplaced(State state)
    {
		if((m_AIEntity.m_AIAbilities & AIAbilities.CantMove)==0)
		{
        	m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, m_OldCrouch,false);
		}
    }
    /// <summary>
    /// Stops any locomotion and seeds the breadcrumb position. It raises the InCombat blend to 1
    /// over 0.25 and keeps the old value for DoPop. Squad members are notified that this entity
    /// entered combat; civilians and squadless entities send nothing.
    /// </summary>
    public override void OnPush()
    {

        m_AIEntity.m_Locomotion.Stop(true, null);
        m_PreviousPos0=m_Owner.transform.position;
  
        m_AIEntity.m_Locomotion.Stop(true, null);

        m_InCombatWas = m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.25f);
         if (DebugOptions.ms_DebugEnabled)
         {
             Log(" InCombat was " + m_InCombatWas); 
         }
        if (!(m_AIEntity is CivilianAI))
        {
            if (m_AIEntity.m_SquadID != 0)
            {
                AIWorld.Get().AddMessage(Message.CreateMessageToSquad(EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT, m_Owner, m_GotoAndKillTarget.transform, m_AIEntity.m_SquadID, 80f, 0.9f));
            }
        }
    }
    /// <summary>
    /// Restores the crouch pose and the InCombat blend, then releases the target's attacker count.
    /// It then clears every reference, including m_Owner, so nothing on this instance should use
    /// the owner after the pop.
    /// </summary>
    protected  override void DoPop()
    {
		m_CanMoveTarget=null;
		if((m_AIEntity.m_AIAbilities & AIAbilities.CantMove)==0)
		{
        	m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, m_OldCrouch);
		}
        if (m_InCombatWas == 0f)
        {
            m_AIEntity.ClearAim();
        }
        // Controllable entities blend InCombat back to 0, with an extra 5 passed to AddAnimBlend.
        // Others return to the value recorded in OnPush.
        if (m_AIEntity.m_IsControllable)
        {
            m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.25f, 5f);
        }
        else
        {
            m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, m_InCombatWas, 0.25f);
        }
        if (m_AIEntity == null)
        {
            Debug.LogError(" m_AIEntity=null");
        }
       
        if (m_GotoAndKillTarget != null)
        {
            if (m_GotoAndKillTarget.GetComponent<AIEntity>() != null)
            {
                m_GotoAndKillTarget.GetComponent<AIEntity>().m_AttackersCount--;
            }
        }
  
        
        m_GotoAndKillTarget =null;
      
        m_AIEntity.ClearAim();
        m_LastSeen = null;
        m_GotoPoint = null;
        m_Shoot = null;
        m_Reload = null;
		m_Owner=null;
    }
    /// <summary>
    /// Giant mechs reload in place. Every other entity pushes a StateReload child, and Update stays
    /// idle until OnChildComplete clears m_Reload.
    /// </summary>
    void Reload()
    {
        if(m_AIEntity is GiantMechAI)
        {
            m_AIEntity.Reload();
            return;
        }
        AddChild(m_Reload=new StateReload(m_Owner, null),true);
 

    }
	/// <summary>
	/// Clears the field of whichever tracked child finished, so Update may create a new one. A
	/// Shoot that ends wanting a reload starts Reload. A finishing melee state restarts the
	/// 5-second melee cooldown.
	/// </summary>
	public  override  void OnChildComplete(State _state)
	{
		
        if (_state == m_GotoPoint)
        {
            m_GotoPoint = null;
           
            return;
        }
        if (_state == m_Reload)
        {
            m_Reload = null;

            return;
        }
        if (_state == m_Shoot)
        {
            if (m_Shoot.m_Reload)
            {
                Reload();
            }
            m_Shoot = null;
  
            return;
        }
		if(_state is StateMeleeAttack)
		{
			m_TimeLastMelee=Time.timeSinceLevelLoad;
		}
	}
    /// <summary>
    /// Returns false to end the state and true to keep it. Early exits come first: a busy approach,
    /// a pure client, the linger timeout, a lost target, or missing last-seen info. Then come
    /// reload waiting, the once-per-second AOE and reinforcement checks, the cover check, and
    /// finally a choice between melee, shooting and moving.
    /// </summary>
    public override bool Update()
    {
        // While the GoToPoint child is running its own children, all decisions are deferred.
        if (m_GotoPoint != null && m_GotoPoint.HasChildren())
        {
            return true;
        }
        // Pure clients only mirror the state received by RPC, so the decision logic runs on the
        // server or a host.
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }
        Vector3 _Delta = m_Owner.position - m_PreviousPos0;
        // 36 is the square of 6, so a new breadcrumb is taken after moving more than 6 units from
        // the last one.
        if (_Delta.sqrMagnitude > 36f)
        {
            m_CountPrev++;
            m_PreviousPos1 = m_PreviousPos0;
            m_PreviousPos0 = m_Owner.position;
        }
		// For example, a linger of 7.3 seconds ends the state on the first frame after 7.3 seconds
		// of frame time has been subtracted.
		if(m_TimeOutIn>0f)
		{
        	m_TimeOutIn -= Time.deltaTime;
			if(m_TimeOutIn<0f)
			{
				return false;
			}

		}
        // With a null target, any entity lingers except Valrafen, which ends at once. A dead or
        // unconscious target makes non-controllable entities linger the same way. Controllable
        // entities, and targets flagged m_IgnoreMe, end the state immediately.
        if (m_GotoAndKillTarget == null || m_GotoAndKillTarget.m_Dead || !m_GotoAndKillTarget.m_Concious || m_GotoAndKillTarget.m_IgnoreMe)
        {
			m_AIEntity.m_Locomotion.Stop(true, null);
			
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" end GotoAndKill target dead");
            }
			if(m_GotoAndKillTarget==null || ((m_GotoAndKillTarget.m_Dead || !m_GotoAndKillTarget.m_Concious) && !m_AIEntity.m_IsControllable))
			{
				if(!(m_AIEntity is ValrafenAI))
				{
					// The timer is only started when it is not already running, so repeated frames
					// without a target do not extend it.
					if(m_TimeOutIn <=0f)
					{
						m_TimeOutIn=5f+Random.value*5f;						
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
            
        }
        // Without last-seen info, the state retries the faction lookup, scans for nearby enemies
        // once per second, and gives up after 10 seconds. It returns true early so nothing below
        // runs without that info.
        if (m_LastSeen == null && !m_OnlyCurrentTarget)
        {
            if (m_GotoAndKillTarget != null)
            {
                m_LastSeen = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenInfoForID(m_GotoAndKillTarget.GetID());
            }
            if (DebugOptions.ms_DebugEnabled && m_LastSeen != null)
            {
                Log("null StateGotoAndKill target " + m_GotoAndKillTarget + " last seen pos " + m_LastSeen.m_LastSeenPos + " age " + (Time.timeSinceLevelLoad - m_LastSeen.m_LastSeenTime));
            }
            m_TimerForRayCast -= Time.deltaTime;
            if (m_TimerForRayCast < 0f)
            {
                m_AIEntity.GetMyEnemiesNearby(40f, true, m_AIEntity.FilterEnemiesForCoverCheck,true);
                m_TimerForRayCast = 1f;
            }
            m_NoSeenTimer += Time.deltaTime;
            if (m_NoSeenTimer > 10f)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(GetName() + " exit because noseen timer >10 " + m_NoSeenTimer);
                }
                return false;
            }
			return true;
        }
   
        if (m_AIEntity is BipedMechAI)
        {
         
            // Biped mechs keep aiming 1 unit above the last-seen position every frame.
            m_AIEntity.SetAimForTarget(m_LastSeen.m_LastSeenPos+Vector3.up, null);
        }
        // While a reload child runs, the state waits.
        if (m_Reload != null)
        {
            return true;
        }
        m_UpdateTimer += Time.deltaTime;

        // Once per second, non-controllable entities first try an area attack, which takes the
        // frame and stops any shooting. Non-Resistance entities also return on that tick, so their
        // decisions run only on the other frames.
        if (!m_AIEntity.m_IsControllable && m_UpdateTimer > 1f)
        {
            m_UpdateTimer -= 1f;

            // see if I should throw grenade /aoe
            if (m_AIEntity.EvaluateAOEAttack())
            {
                if (m_Shoot != null)
                {
                    m_Shoot.ForceStop(false);
                }
                return true;
            }
            
            if (m_AIEntity.m_Group != GroupID.Resistance)
            {
                return true;
            }

        }
        // Non-Resistance entities ask for reinforcements on every frame that reaches this point.
        if (m_AIEntity.m_Group != GroupID.Resistance)
        {
            StateCall.MakeAIDecision(m_AIEntity, CallType.REINFORCE);
        }
        if (m_AIEntity.GetBestWeapon() == null)
        {
            Debug.LogError(m_Owner.name + " has no Weapon but is in goto and kill state");
        }
        // The ideal range is 90% of the drawn weapon's range, falling back to the best weapon. For
        // example, a range of 50 gives an ideal range of 45.
        float _ideal = m_AIEntity.GetBestWeapon().Get_range() * 0.9f;
        if (m_AIEntity.GetWeapon() != null)
        {
            _ideal = m_AIEntity.GetWeapon().Get_range() * 0.9f;
        }

        // The cover check runs only for non-controllable entities with unrestricted animations and
        // a weapon out. They must also be fully in combat, not originally crouched, and have seen
        // the target within 20 seconds. ConsiderLookingForCover only ever returns false, so its
        // effect is the search and a possible ForceStop.
        if (!m_AIEntity.m_IsControllable)
        {
			if((m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims)==0)
			{
            if(m_AIEntity.GetWeapon()!=null)
            {
            if (m_AIEntity.GetAnimValueFloat(AIEntity.m_APInCombat) >= 0.99f && !m_OldCrouch
                && m_LastSeen != null && Time.timeSinceLevelLoad - m_LastSeen.m_LastSeenTime < 20f)
            {

                if (ConsiderLookingForCover())
                {
                    m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false);
                    return true;
                }

            }
            }
			}
        }
        if (!m_AIEntity.IsSuppressed())
        {
            //This is just here to make sure we have the correct animation for the enemy that has been suppressed
            //and are now doing the goto and kill state.

			if (m_Shoot == null && m_AIEntity.GetWeapon() != null && (((m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims)!=0) || m_AIEntity.GetAnimValueFloat(AIEntity.m_APInCombat) >= 0.99f))
            {          
                    bool _forWalk = true;
                    bool _HasLOS = false;
                    bool _Followtarget = false;

                    // A new decision needs both a target and last-seen info; without them the
                    // state ends. A lingering state with no target can reach this point and end
                    // here.
                    if (m_GotoAndKillTarget == null || m_LastSeen == null)
                    {
                        return false;
                    }

                    Vector3 d = m_GotoAndKillTarget.transform.position - m_LastSeen.m_LastSeenPos;
                    // If the target has moved more than 4 units from where it was last seen,
                    // HasLOS is told to follow the target.
                    if (d.magnitude > 4f)
                    {
                        _Followtarget = true;
                    }

                    // The sight check covers a full circle (2π) out to the ideal range.
                    if (m_AIEntity.HasLOS(m_GotoAndKillTarget.transform, _ideal, Mathf.PI * 2f, false, _forWalk, !m_AIEntity.m_IsControllable, _Followtarget))
                    {
                        _HasLOS = true;


                        // Only private tracking is refreshed on sight here. The shared faction
                        // record is left as it is.
                        if (m_OnlyCurrentTarget)
                        {
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                Log(" have LOS update LastSeenpos " + m_GotoAndKillTarget.transform.position + " time " + Time.timeSinceLevelLoad);
                            }
                            m_LastSeen.m_LastSeenPos = m_GotoAndKillTarget.transform.position;
                            m_LastSeen.m_LastSeenTime = Time.timeSinceLevelLoad;

                            if (DebugOptions.ms_DebugEnabled && m_LastSeen != null)
                            {
                                Log(" StateGotoAndKill Update last seen target " + m_GotoAndKillTarget + " last seen pos " + m_LastSeen.m_LastSeenPos + " age " + (Time.timeSinceLevelLoad - m_LastSeen.m_LastSeenTime));
                            }
                        }
                    }
     

                    Vector3 _dir = m_GotoAndKillTarget.transform.position - m_Owner.position;
                    float _closestDist = _dir.magnitude;
                    // Melee reach is 3 units, or 6 for mechs.
                    float _within = 3f;
                    if (m_AIEntity.IsMech())
                    {
                        _within = 6f;
                    }
                    if (_HasLOS && _closestDist < _within && m_CanMove)
                    {
                        // A controllable entity only melees the target it was allowed to move to.
                        // The target must be an AIEntity without restricted animations. For a
                        // controllable attacker, a target whose Health reports WillUseDamageMods
                        // for this owner is not meleed. The melee state is pushed on the main
                        // stack rather than added as a child.
                        if (!m_AIEntity.m_IsControllable || m_CanMoveTarget == m_GotoAndKillTarget.transform)
                        {
                            if ((m_AIEntity.m_AIAbilities & AIAbilities.CanMelee) != 0 && (m_AIEntity.m_AIAbilities & AIAbilities.CantMove) == 0 && !(m_AIEntity is MiniMechAI) && Time.timeSinceLevelLoad - m_TimeLastMelee > 5f && !m_OldCrouch)
                            {
                                AIEntity _target = m_GotoAndKillTarget.GetComponent<AIEntity>();
                                if (_target != null && (_target.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
                                {
                                    bool _canMeleePlayer = false;
                                    if (m_AIEntity.m_IsControllable)
                                    {
                                        Health _h = m_GotoAndKillTarget.GetComponent<Health>();
                                        if (_h != null)
                                        {
                                            if (_h.WillUseDamageMods(m_Owner))
                                            {
                                                _canMeleePlayer = true;
                                            }
                                        }
                                    }
                                    if (!_canMeleePlayer)
                                    {
                                        if (DebugOptions.ms_DebugEnabled)
                                        {
                                            float _time = Time.timeSinceLevelLoad - m_TimeLastMelee;
                                            Log(" time since last melee " + _time);
                                        }
                                        m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false);
                                        m_TimeLastMelee = Time.timeSinceLevelLoad;
                                        m_AIEntity.m_Stack.Push(new StateMeleeAttack(m_Owner, _target,30f), null);
                                        return true;
                                    }
                                }
                            }
                        }
                        
                    }

                    // In sight and within range, a new Shoot child is created at most every 4
                    // seconds and never inside a stop-shoot window. Any approach is stopped, with
                    // m_StopOnExit set first.
                    if (_HasLOS && _closestDist < _ideal)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log("StateGotoAndKill Push Shoot and stop goto ?" + m_GotoPoint);
                        }
                        if (Time.timeSinceLevelLoad > m_NoShootUntil)
                        {
                            m_NoShootUntil = Time.timeSinceLevelLoad + 4f;
                            AddChild(m_Shoot = new Shoot(m_AIEntity.transform, m_GotoAndKillTarget.transform, m_AIEntity.GetWeapon(), true, 0f, 0f, 0, true, -1f), true);
                        }

                        if (m_GotoPoint != null)
                        {
                            m_GotoPoint.m_StopOnExit = true;
                            m_GotoPoint.ForceStop(false);
                            m_GotoPoint = null;
                        }
                    }
                    else if (m_GotoPoint == null)
                    {
						// An entity that cannot move, with no sight of the target or out of range,
						// has nothing left to try.
						if ((m_AIEntity.m_AIAbilities & AIAbilities.CantMove) != 0 )
						{
							Log("cant move and have no LOS and out of range so abort ");
							return false;
						}
                        if (m_AIEntity.m_IsControllable)
                        {
                            // Controllable entities run toward the target's current position,
                            // stopping within 3 units, only when allowed to move to this target.
                            // Otherwise the state ends.
                            if (m_CanMove && m_CanMoveTarget == m_GotoAndKillTarget.transform)
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(" resistance can move so gotopoint hasLos" + _HasLOS + " dist " + _closestDist + " ideal " + _ideal);

                                }
                                m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, m_OldCrouch);
                                m_GotoPoint = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_GotoAndKillTarget.transform.position,3f, MoveType.RUN, false, true);
                            }
                            else
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log("controlable exit GotoAndKill  because cant move to enemy and nolos or dist " + _closestDist + " > range " + _ideal);
                                }
                                return false;
                            }

                        }
                        else
                        {
                            // Height differences under 4 units are ignored. For example, last seen
                            // 3 up and 4 across gives 4, below 5, so the state ends. At 4.5 up,
                            // the distance is about 6.02, so the entity runs there.
                            Vector3 delevation = m_LastSeen.m_LastSeenPos - m_Owner.position;
                            if (Mathf.Abs(delevation.y) < 4f)
                            {

                                delevation.y = 0f;
                            }
                            if (delevation.magnitude < 5f)
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(GetName() + " exit because close to m_LastSeen pos " + (m_GotoAndKillTarget.transform.position - m_Owner.position).magnitude);
                                }

                                return false;
                            }
                            else
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(GetName() + " GOTO m_LastSeen pos " + m_LastSeen.m_LastSeenPos);
                                }
                                // Entities restricted to patrol areas only move to a last-seen
                                // position inside one of their patrol area IDs. Otherwise no
                                // approach is created this frame.
                                if ((m_AIEntity.m_AIAbilities & AIAbilities.RestrictMovementToPatrolID) == 0 || TileMap.Get().IsIDInList(m_LastSeen.m_LastSeenPos, m_AIEntity.m_PatrolAreaIDs))
                                {
                                    m_GotoPoint = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_LastSeen.m_LastSeenPos, 2f, MoveType.RUN, false, true);
                                }
                                else
                                {
                                    m_GotoPoint = null;
                                }
                               
                            }
                        }
                        if (m_GotoPoint != null)
                        {
                            AddChild(m_GotoPoint, true);
                        }
                    }
                }
            
            else
            {
               
                // While a Shoot runs, or the entity is not yet fully in combat, the InCombat blend
                // keeps being pushed toward 1.
                m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat,1f, 0.1f);
            }

        }
        return true;
    }
    /// <summary>
    /// Triggers when misses exceed hits with more than 3 misses, or when health falls below 1 -
    /// bravery × 0.5. For example, a bravery of 0.6 gives a threshold of 0.7, so 65% health
    /// triggers. A cover node found under a StateCoverCombat parent is stored and the state stops.
    /// This method only ever returns false.
    /// </summary>
    bool ConsiderLookingForCover()
    {
		if((m_AIEntity.m_AIAbilities & AIAbilities.CantMove)!=0)
			return false;
        // consider looking for cover
        Weapon w = m_AIEntity.GetWeapon();

        m_CheckForCoverTimer += Time.deltaTime;
        if ((w.BulletsMissed > w.BulletsHit && w.BulletsMissed > 3) || m_Owner.GetComponent<Health>().GetHealthPercentage(true) < (1f - (m_AIEntity.m_Stats.m_Bravery * 0.5f)))
        { 
            if (m_CheckForCoverTimer > 1f)
            {
                m_CheckForCoverTimer = 0f;
             
                // The search is skipped with no target, for civilians, for entities flagged
                // NoCoverSupport, and for those lacking the FindBetterCover ability.
                if (m_GotoAndKillTarget != null && m_AIEntity.m_Group != GroupID.Civs && (m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport) == 0 && (m_AIEntity.m_AIAbilities & AIAbilities.FindBetterCover) != 0)
                {
                    m_FindCoverCount++;
                    CoverNode _bestNode = StateCoverCombat.FindCover(m_AIEntity,m_GotoAndKillTarget.GetComponent<AIEntity>());
                    if (_bestNode != null && m_Parent is StateCoverCombat)
                    {
                        m_UseCoverNode = _bestNode;
                        ForceStop(false);
                    }
                }
            }
        }
        return false;
    }
}
