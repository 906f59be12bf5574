/*
 * Guard behaviour state: the owner resolves a guard node, either the one passed in or the best one
 * within 50 units for its group. It claims a guard point on that node, walks there through a
 * GoToPoint child, and then holds the spot with the guard animation flag set. Update dispatches on
 * the private GuardState, and investigation or area-search messages push child states and cancel
 * the walk. When the squad boss starts guarding it loads a countdown and tells the other members
 * to guard; Update returns false once that countdown runs out. DoPop force-stops the StateGuard on
 * every other squad member and releases the claimed point. Network clients skip the logic in
 * Update and OnChildComplete, and the server announces the state with an RPC.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public class StateGuard : State
{
	/// <summary>
	/// Phase read by Update: movingToGuardPos walks to the point, guarding holds it, and turnToLook
	/// counts m_LookTimer down before walking again.
	/// </summary>
	private enum GuardState
	{
		movingToGuardPos,
		guarding,
		investigating,
		turnToLook
	}

	/// <summary>
	/// Node being guarded; if it is still null after the constructor's fallback search, OnPush
	/// stops the state at once.
	/// </summary>
	public GuardNode m_GuardTarget = null;
	/// <summary>
	/// The slot on the node, claimed through AssignGuardToPoint in PushGoTo, kept across retried
	/// walks and released in DoPop.
	/// </summary>
	private GuardPoint m_GuardPoint = null;
	/// <summary>
	/// Written through the State property so that OnGuardStateChanged fires only on a real change
	/// of phase.
	/// </summary>
	GuardState m_State = GuardState.movingToGuardPos;

	/// <summary>
	/// Countdown in seconds used only by the squad boss; StartGuarding loads it and GuardLogic
	/// decrements it.
	/// </summary>
	public float m_Timer = 0.0f;
	/// <summary>
	/// When m_UseFakeTimer is set before guarding starts, StartGuarding takes this value instead of
	/// the node's m_GuardTime and clears the flag, so the override is used once.
	/// </summary>
	public float m_TimerFromFake = 0.0f;
	public bool m_UseFakeTimer = false;

    GoToPoint m_GotoPoint = null;
    private float m_LookTimer = 0.0f;
    StateInvestigateSuspect m_InvestigateSuspect = null;

	/// <summary>
	/// A non-zero hash replays that animator state at animTime on layer 0 and sets the guard flag;
	/// a hash of 0 leaves the animator alone.
	/// </summary>
	public StateGuard(Transform _owner, GuardNode _guardTarget = null, int hash = 0, float animTime = 0.0f, bool _animValue = false) : base(_owner) 
    {

        if (DebugOptions.ms_DebugEnabled)
        {
            m_AIEntity.Log(" State Guard  anim hash " + hash + " time:  " + animTime + " _animValue " + _animValue);
        }

		m_GuardTarget = _guardTarget;

        if (hash != 0)
        {
            Debug.LogError(GetName() + " " + m_AIEntity + " set guard anim value " + _animValue);
            SetAnimValue(_animValue);
            m_AIEntity.m_Animator.Play(hash, 0, animTime);
        }

		//	Used when false is set; If we're starting the state from a failed goto or something else
        if (m_GuardTarget == null)
        {
            // The best node within 50 units for the owner's group; the result can still be null.
            m_GuardTarget = GuardNodeManager.Get().FindBestGuardNode(_owner.position, 50.0f, m_AIEntity.m_Group);
        }

        if (NetworkServer.active && m_GuardTarget != null)
        {
            // Sent after the fallback so the resolved target is announced; with no target the
            // state stops in OnPush and is not networked. The RPC sends hash 0 and false
            // because the anim state is only resent from RecreateState.
            m_AIEntity.CallRpcIDStateGuard(m_NID, m_GuardTarget.GetComponent<UID>().GetSUID(), 0, animTime, false);
            m_Networked = true;
        }
	}

    /// <summary>
    /// Resends the guard RPC with the current layer-0 state hash, normalized time and guard flag,
    /// so a rebuilt client copy can jump to the same pose. It only does so for a state the server
    /// has already networked.
    /// </summary>
    public override void RecreateState()
    {
        if (NetworkServer.active && m_Networked)
        {
            AnimatorStateInfo animtorStateInfo = m_AIEntity.m_Animator.GetCurrentAnimatorStateInfo(0);
            int hashname = animtorStateInfo.fullPathHash;
            float normtime = animtorStateInfo.normalizedTime;
            if (DebugOptions.ms_DebugEnabled)
            {
                m_AIEntity.Log(" State Guard Update anim hash " + hashname  + " time:  " + normtime);
            }
            m_AIEntity.CallRpcIDStateGuard(m_NID, m_GuardTarget.GetComponent<UID>().GetSUID(), hashname, normtime, this.GetAnimValue());
        }
    }


	/// <summary>
	/// Setter only; assigning the current phase again does nothing.
	/// </summary>
	private	GuardState State{ 
		set{
			if( m_State != value ){
				m_State = value;
				OnGuardStateChanged();
			}
		}
	}

	/// <summary>
	/// Only a guarding owner can be bribed, so any phase change asks the entity to recompute its
	/// bribe amount.
	/// </summary>
	void	OnGuardStateChanged(){
		if( m_AIEntity ){
			m_AIEntity.UpdateBribeAmount();
		}
	}

    public GuardNode GetGuardNode()
    {
        return m_GuardTarget;
    }
    
	/// <summary>
	/// Both handled branches push a child and then cancel any walk in progress, so the owner stops
	/// heading to its point while it investigates.
	/// </summary>
	public override bool HandleMessage( Message _msg )
	{
        switch( _msg.m_Type )
        {
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA: 
                {
                    // The search child is not tracked, so after it ends MovingLogic pushes the
                    // walk again once no children remain and the phase is still movingToGuardPos.
                    AddChild(m_AIEntity.CreateSearch(_msg.m_Pos, 13.0f));
                    if(m_GotoPoint != null)
                    {
                        m_GotoPoint.ForceStop(false);
                        m_GotoPoint = null;
                    }               
				
                    return true;
                }
            case EventMessageType.DOOR_NOISE:
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE:
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY:
                {
                    AIEntity source = _msg.m_Cause.GetComponent<AIEntity>();
                    // The last argument is true only for a noise message, not for door noise, a
                    // body or a general investigation.
                    m_InvestigateSuspect = new StateInvestigateSuspect(m_Owner, _msg.m_Pos, true, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE);


				    // Entities with RestrictedAnims leave the guard animation flag untouched; the
				    // same check guards every SetAnimValue call in this class.
				    if( ( m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims ) == 0 ){

					    SetAnimValue( false );
                    } 
                    AddChild(m_InvestigateSuspect);
                    if (m_GotoPoint != null)
                    {
                        m_GotoPoint.ForceStop(false);
                        m_GotoPoint = null;
                    }
                    return true;
                }
        }

		return	false;
	}

    /// <summary>
    /// Tutorial guard nodes drive the patrol-wait parameter instead of the guard one; the getter
    /// and setter must pick the same parameter, and both need m_GuardTarget to be non-null.
    /// </summary>
    private bool GetAnimValue()
    {
        if (m_GuardTarget.m_TutorialGuard)
        {
            return m_AIEntity.GetAnimValueBool(AIEntity.m_APPatrolWait);
        }
        else
        {
            return m_AIEntity.GetAnimValueBool(AIEntity.m_APGuard);
        }
    }

    private void SetAnimValue(bool val)
    {
        if (m_GuardTarget.m_TutorialGuard)
        {
            m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, val);
        }
        else
        {
            m_AIEntity.SetAnimValue(AIEntity.m_APGuard, val);
        }
    }

	public override void OnForceStop()
	{
	}

	public override void OnReplaced( State _state )
	{
		if( ( m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims ) == 0 ){
			SetAnimValue( false );
		}
	}

	 /// <summary>
	 /// With no node the state stops itself. Otherwise it draws a weapon if none is held, starts a
	 /// blend on the in-combat parameter and clears aim. The walk itself is pushed later, by the
	 /// first MovingLogic call.
	 /// </summary>
	 public override void OnPush()
    {
        if (m_GuardTarget == null)
        {
            base.ForceStop(false);
        }
        else
        {
            if (m_AIEntity.GetWeapon() == null)
            {
                m_AIEntity.GetWeaponOut(true);
            }
            m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0.0f, 0.25f);
            m_AIEntity.ClearAim();
        }
        OnGuardStateChanged();
    }

	/// <summary>
	/// Any resume goes back to walking, so a guard drawn away by a child approaches its point again
	/// and restarts guarding through StartGuarding.
	/// </summary>
	public override bool OnResume( State _state )
	{
		State = GuardState.movingToGuardPos;
		return	true;
	}

	protected override void DoPop()
	{
        m_InvestigateSuspect = null;
        // Runs before the point is released, so squad members drop their guard states whenever
        // this one pops.
        TellSquadMembersToStopGuardingAndFollow();

        if (m_GuardPoint != null)
        {
            m_GuardPoint.RemoveGuard(m_AIEntity);
            m_GuardPoint = null;
        }

		if( ( m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims ) == 0 ){
			SetAnimValue( false );
		}
    }

    /// <summary>
    /// Only the server reacts to finished children.
    /// </summary>
    public override void OnChildComplete(State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
            return;

        if (_state == m_GotoPoint)
        {
            m_GotoPoint = null;
            if (m_State == GuardState.movingToGuardPos)
            {
                // Only horizontal distance counts, and under 2.5 units is arrival; for example a
                // delta of (2, 5, 1) loses its y, gives about 2.24, and guarding starts. A larger
                // gap pushes the walk again.
                Vector3 delta = m_GuardPoint.transform.position - m_Owner.position;
                delta.y = 0;

                //If we are finishing properly and we go to the right place
                if (delta.magnitude < 2.5f)
                {
                    StartGuarding();
                }
                else
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        LogError(GetName() + "StateGuard not as close as it should be: " + m_AIEntity.m_Locomotion.RemainingDistance() + " range " + ((GoToPoint)_state).m_DestRange + " delta " + delta);
                    }
                    PushGoTo();
                }
            }
        }
        else if(_state == m_InvestigateSuspect)
        {
            m_InvestigateSuspect = null;
            // After an investigation the guard returns to its point.
            State = GuardState.movingToGuardPos;
            PushGoTo();
        }
    }
    public override string ExtraDebugInfo()
    {
        string str = "state " + m_State + " timer " + m_Timer + " is Boss " + m_AIEntity.IsSquadBoss() + " looktimer " + m_LookTimer;
        return str;
    }
	/// <summary>
	/// Acts only from movingToGuardPos, so repeated calls do nothing. It sets the guard flag and
	/// root motion, and the server sends the settled position and yaw to clients.
	/// </summary>
	void	StartGuarding(){
		if( m_State == GuardState.movingToGuardPos ){
			State = GuardState.guarding;

			if( ( m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims ) == 0 ){
				SetAnimValue( true );
			}

			m_AIEntity.SetRootMotion( true, true );

            if (NetworkServer.active)
            {
                m_AIEntity.CallRpcSetPosAndYaw(m_AIEntity.transform.position, m_AIEntity.transform.eulerAngles.y);
            }

			// Only the boss owns the timer and issues the guard order to the squad.
			if( m_AIEntity.IsSquadBoss() ){
                if (m_UseFakeTimer)
                {
                    m_UseFakeTimer = false;
                    m_Timer = m_TimerFromFake;
                }
                else
                { 
				    m_Timer = m_GuardTarget.m_GuardTime;
                }
				TellSquadMembersToTakeGuardingPositions();
			}
        }
	}

	/// <summary>
	/// Sends the minion guard message to each member except the owner itself, with the node as
	/// cause and target.
	/// </summary>
	void	TellSquadMembersToTakeGuardingPositions(){
		//	Pops StateFollow off minions and moves them back to the target guard position

		List<UID>	squad = SquadManager.Get().GetSquadMembers( m_AIEntity.m_SquadID );

		for( int i = 0; i < squad.Count; i++ ){
			if( squad[i] != m_AIEntity.m_UID ){
				AIEntity	ai = squad[i].GetComponent<AIEntity>();
				ai.m_Stack.HandleMessage( Message.CreateMessageCause(
					EventMessageType.ACTION_TELL_MINIONS_TO_GUARD, 
					m_GuardTarget.transform,
					m_GuardTarget.transform ) );
			}
		}
	}

	/// <summary>
	/// Force-stops the StateGuard found on each other member's stack; members without one are
	/// skipped.
	/// </summary>
	void	TellSquadMembersToStopGuardingAndFollow(){
		List<UID>	squad = SquadManager.Get().GetSquadMembers( m_AIEntity.m_SquadID );

		for( int i = 0; i < squad.Count; i++ ){
			if( squad[i] != m_AIEntity.m_UID ){
				AIEntity	ai = squad[i].GetComponent<AIEntity>();
				StateGuard	guardState = (StateGuard)ai.m_Stack.Find( typeof( StateGuard ) );
				if( guardState != null ){
					guardState.ForceStop( false );
				}
			}
		}
	}

	/// <summary>
	/// Acts only while walking with no walk in progress. If the node has no free point it logs a
	/// warning and stops. Within 1.5 horizontal units it turns to the point's forward and guards on
	/// the spot. Otherwise it pushes a GoToPoint with a 0.1 range that ends facing the same
	/// direction.
	/// </summary>
	void	PushGoTo(){
		if( m_State == GuardState.movingToGuardPos && m_GotoPoint == null ){
            if (m_GuardPoint == null)
            {
                m_GuardPoint = m_GuardTarget.AssignGuardToPoint(m_AIEntity);
            }
                if( m_GuardPoint == null ){
			    Debug.LogWarning( m_AIEntity.name + " is trying to guard location: " + m_GuardTarget + " but no guard point was available",
							     m_GuardTarget.transform );
			    ForceStop( false );

		    }else{
			
			    Vector3	delta = m_GuardPoint.transform.position - m_AIEntity.transform.position;
			    delta.y = 0;

			    if( delta.magnitude < 1.5f ){
				    m_AIEntity.SetForceFaceDir( m_GuardPoint.transform.forward, 180.0f );
				    StartGuarding();

			    }else{
                    m_GotoPoint = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_GuardPoint.transform.position, 0.1f, MoveType.NONE, false, true);
                    m_GotoPoint.EndFacing( m_GuardPoint.transform.forward );
                    AddChild(m_GotoPoint);
                }
		    }
		}
	}

	public override bool Update()
	{
        // On a pure client the state stays alive, but all decisions come from the server.
        if (NetworkClient.active && !NetworkServer.active)
            return true;


		if( m_GuardPoint != null ){
			VelleZo.DrawLine( m_Owner.position, m_GuardPoint.transform.position, Color.magenta, DebugLineType.StatePatrol );
		}

		switch( m_State ){
			// The investigating phase has no case here, so it reaches the final return false.
			case GuardState.movingToGuardPos:
				return	MovingLogic();
				
			case GuardState.guarding:
				return	GuardLogic();

            case GuardState.turnToLook:
				m_LookTimer -= Time.deltaTime;
				if( m_LookTimer < 0 ){
					State = GuardState.movingToGuardPos;
				}
				return true;
		}

		return	false;
	}

	bool	MovingLogic()
	{
		if( !HasChildren() ){
			PushGoTo();
        }

		return	true;
	}

	 bool	GuardLogic()
	{
        //if there is anyone in the squad, the boss should have the timer
        if (NetworkClient.active && !NetworkServer.active)
            return true;
        // A timer at or below 0 means guarding with no limit, which covers non-boss members. For
        // example, m_Timer 0.01 minus a deltaTime of 0.016 gives -0.006, and Update returns false.
        if (m_AIEntity.IsSquadBoss() && m_Timer > 0)
        {
            m_Timer -= Time.deltaTime;

            if (m_Timer < 0)
            {
                return false;
            }
        }
		return	true;
	}

	public void	OnPoppedCallback( State _state ){
		OnGuardStateChanged();
	}

	public bool	IsGuarding(){
		return	m_State == GuardState.guarding;
	}
		
	public bool	CanBeBribed(){
		// Guarding alone is not enough; the node must also be flagged as a bribable position.
		return	IsGuarding() && m_GuardTarget.BribablePosition;
	}

	public float	GetBribeAmount(){	
		// Returns 0 whenever CanBeBribed is false, otherwise the node's bribe amount.
		return	!CanBeBribed() ? 0.0f : m_GuardTarget.m_Bribeamount;
    }
}
