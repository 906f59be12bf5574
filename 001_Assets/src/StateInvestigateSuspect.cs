/*
 * Drives an AI entity through a suspicion check: it faces a suspect entity, a position or a list
 * of positions, waits a short random delay, then walks or runs there while building a suspicion
 * score from suspects it can see. On the server the state sends an RPC so clients mirror it;
 * clients play the visuals only, while the server alone creates movement children, runs the timers
 * and decides the outcome. Update handles the start delay, the exit timer, the suspicion update
 * and a five-second idle limit, in that order. Reaching 100 suspicion with a live suspect in view
 * hands off to arrest or attack; without one it just stops the state. Messages can add suspects,
 * redirect travel toward noises or widen the search.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateInvestigateSuspect : State
{
	/// <summary>
	/// Seconds spent with no child state while alive and conscious; Update ends the state once this
	/// passes 5.
	/// </summary>
	float m_Timer;

	public Transform m_Cause;
	public GoToPoint m_GotoInvestigate;
	/// <summary>
	/// AddSuspect raises this score and UpdateSuspicionTargets decays it and acts on it at 100. The
	/// position-based constructors start it at 50, so the early-exit check in Update, which needs
	/// less than 50, never ends them.
	/// </summary>
	public float m_Suspicion;
	/// <summary>
	/// Suspects being tracked; entries drop out when destroyed, ignored, under arrest or out of
	/// line of sight.
	/// </summary>
	public List<AIEntity> m_SuspicionTargets = new List<AIEntity>();
	public Vector3 m_InvestigatePos;
    /// <summary>
    /// Level time of the last sighting or new suspect; it sets the two-second decay delay and feeds
    /// the early-exit check in Update.
    /// </summary>
    public float m_TimeSuspiciousEventSeen;
	/// <summary>
	/// Remaining points of a multi-point search, consumed from the end like a stack.
	/// </summary>
	private List<Vector3> m_InvestigatePosList;

	public bool m_PlaySuspectEnter;
	public bool m_PlaySuspectExit;
	public bool m_PlaySuspectEnterDone;

    /// <summary>
    /// Extended searches skip the enter animation, start after 0.1 seconds instead of a random
    /// delay, hold the exit timer at 1 second instead of 0.5, and can push a StateSearch on pop.
    /// </summary>
    bool m_ExtendedSearch = false;
    /// <summary>
    /// Counts down only while there is no movement child; reaching zero ends the state.
    /// </summary>
    float m_ExitTimer;
    /// <summary>
    /// Delay before StartInvestigate runs; the -1 set by the extended constructors is replaced with
    /// 0.1 in OnPush.
    /// </summary>
    float m_StartInvestigateTimer;
    bool m_Started = false;
	/// <summary>
	/// Copy of the first random delay, still used as the "seen recently" window after OnPush
	/// shortens the timer.
	/// </summary>
	float m_PreSearchTime;

    /// <summary>
    /// Makes the 100-suspicion branch run once, so arrest, attack or stop happens a single time.
    /// </summary>
    bool m_AllReadyAttacked = false;

    bool m_WasCausedByNoise = false;
    /// <summary>
    /// Level time before which noise messages are ignored.
    /// </summary>
    float m_NoNoiseDistrationUntil = 0f;

    /// <summary>
    /// Counts failed arrivals and is never reset, so there are at most three retries over the
    /// state's life.
    /// </summary>
    int m_NavRetry = 0;
    /// <summary>
    /// Limits AddSuspect destination updates to one every 0.5 seconds.
    /// </summary>
    float m_TimeDestinationRefreshed = 0f;

    public StateInvestigateSuspect(Transform _owner, AIEntity _cause, bool _extended, bool _causedByNoise = false) : base(_owner, false)
	{
		if ( NetworkServer.active )
		{
			// On the server, the suspect's network id, or 0 when there is no suspect, goes to
			// clients so they mirror this state.
			m_AIEntity.CallRpcIDStateInvestigateSuspectTarget ( m_NID, _cause != null ? _cause.m_UID.GetNID() : 0, _extended, _causedByNoise );
			m_Networked = true;
		}
        
        if (m_AIEntity.m_UID.m_IsHijacked || m_AIEntity.IsStunned())
        {
            Debug.LogError(_owner + " Hijacked person StateInvestigateSuspect "+m_AIEntity.m_CurrentTaskImportance);
        }

        // The cause is dereferenced here, so this constructor needs a non-null cause; its position
        // is the first place to face and go.
        m_InvestigatePos = _cause.transform.position;
		// CommonInit also calls AddSuspect, which registers the cause and timestamps the sighting.
		CommonInit(_cause);

		m_ExtendedSearch = _extended;
		if ( m_ExtendedSearch )
		{
			if (DebugOptions.ms_DebugEnabled)
				m_AIEntity.Log(" StateInvestigateSuspect:: m_ExtendedSearch", 0);

			m_StartInvestigateTimer = -1;
		}
		else
		{
			// Non-extended searches play the enter animation on the next Update, except for
			// ValrafenAI.
			if (!(m_AIEntity is ValrafenAI))
				m_PlaySuspectEnter = true;
		}

		m_WasCausedByNoise = _causedByNoise;
	}

    public StateInvestigateSuspect(Transform _owner, Vector3 _position, bool _extended, bool _causedByNoise) : base(_owner, false)
	{
		if ( NetworkServer.active )
		{
			m_AIEntity.CallRpcIDStateInvestigateSuspect ( m_NID, _position,_extended, _causedByNoise );
			m_Networked = true;
		}

        if (m_AIEntity is TurretAI)
        {
            VelleZo.LogErrorSQL(_owner.fullname() + " Turret pushes StateInvestigateSuspect()  ");
        }

        if (DebugOptions.ms_DebugEnabled)
			m_AIEntity.Log( _owner.name+" start investigate _cause "+_position+"extended "+_extended+ " noise "+ _causedByNoise, 0);
		
		// A zero position is only logged; it is still used as the destination.
		if ( _position == Vector3.zero )
		{
			Debug.LogError( "investigate origin _extended "+_extended+ " _causedByNoise "+ _causedByNoise);
		}
		
        m_InvestigatePos = _position;
		CommonInit( null );

		m_ExtendedSearch = _extended;
		m_Suspicion = 50;
		if ( m_ExtendedSearch )
		{
			m_StartInvestigateTimer = - 1;
			if (DebugOptions.ms_DebugEnabled)
				m_AIEntity.Log(" StateInvestigateSuspectPos:: m_ExtendedSearch", 0);
		}
		else
		{
			if ( !(m_AIEntity is ValrafenAI)) 
			{
				m_PlaySuspectEnter = true;
				if (DebugOptions.ms_DebugEnabled)
					m_AIEntity.Log(" StateInvestigateSuspectPos:: set m_PlaySuspectEnter true", 0);
			}
		}
        m_WasCausedByNoise = _causedByNoise;
    }

	/// <summary>
	/// A multi-point search.
	/// </summary>
	public StateInvestigateSuspect(Transform _owner, List<Vector3> _positionList) : base(_owner, false)
	{
		if ( NetworkServer.active && _positionList != null && _positionList.Count>0)
		{
			m_AIEntity.CallRpcIDStateInvestigateSuspectPosList ( m_NID, _positionList.ToArray() );
			m_Networked = true;
		}

		// A list search always runs as an extended search.
		m_ExtendedSearch= true;

        // A null or empty list stops the state. Otherwise the last point is visited first and
        // stays in the list until OnChildComplete pops it.
        if (_positionList==null || _positionList.Count==0)
        {
            Debug.LogError("investigate _positionList is null or empty _extended ");
            ForceStop(false);
        }
		else
		{
			m_InvestigatePosList = _positionList;
			m_InvestigatePos = _positionList[ _positionList.Count-1];
		}

		CommonInit(null);

		// start close enough
		m_Suspicion = 50;
		if ( m_ExtendedSearch )
		{
			m_StartInvestigateTimer = - 1;
			if (DebugOptions.ms_DebugEnabled)
				m_AIEntity.Log(" StateInvestigateSuspect PosList:: m_ExtendedSearch", 0);
		}
		else
		{
			if ( !(m_AIEntity is ValrafenAI)) 
			{
				m_PlaySuspectEnter = true;
				if (DebugOptions.ms_DebugEnabled)
					m_AIEntity.Log(" StateInvestigateSuspect PosList:: set m_PlaySuspectEnter true", 0);
			}
		}
		m_WasCausedByNoise = false;
	}

	/// <summary>
	/// Registers a suspect and adds suspicion scaled by frame time, nearness and the suspect's own
	/// suspicion toward this group. distMult falls from 1.1 at zero distance to 0.1 at full vision
	/// range and goes negative beyond that; at half the range it is 0.6. Anything within 3 units
	/// adds a flat 101, so a single call reaches the 100 threshold.
	/// </summary>
	void AddSuspect(AIEntity _cause)
	{
		if ( _cause != null )
        {
			if ( ! m_SuspicionTargets.Contains( _cause ) )
            {
				m_SuspicionTargets.Add( _cause );
				if (m_Suspicion==0)
					m_Suspicion = 1;
            }

			float maxDist = AIWorld.ms_StandardEnemyVisionRange;
			Vector3 diff = _cause.transform.position - m_Owner.position;
            float distMult = 1.1f - diff.magnitude / maxDist;

            float targetSusMult = 1 + _cause.GetSuspicion(m_AIEntity.m_Group) / 150 ;

			float suspicion = AIWorld.Get().m_ScaleSuspicion * distMult * targetSusMult * Time.deltaTime;
			if ( diff.magnitude < 3)
				suspicion += 101;

			m_Suspicion += suspicion;

			if (DebugOptions.ms_DebugEnabled)
                Log(" Offset Suspicion " + suspicion + " seen " + _cause + " distMult " + distMult + " susMult " + targetSusMult + " m_Suspicion " + m_Suspicion);

			// The destination leads the suspect by one unit along its facing.
			m_InvestigatePos = _cause.transform.position + _cause.transform.forward;

			float timeSinceLastRefresh = Time.timeSinceLevelLoad - m_TimeDestinationRefreshed;
			if ( m_GotoInvestigate != null && timeSinceLastRefresh > 0.5f)
			{
				m_GotoInvestigate.UpdateDestination( m_InvestigatePos );
				m_TimeDestinationRefreshed = Time.timeSinceLevelLoad;
			}
		}
		// This runs even with a null suspect, so building the state counts as a sighting.
		m_TimeSuspiciousEventSeen = Time.timeSinceLevelLoad;
	}



	void CommonInit( AIEntity _cause )
	{
		m_Layer = StateLayer.MOVEMENT;

		if ( _cause != null)
			m_Cause = _cause.transform;

		// Random delay of 0.5 to 0.9 seconds before moving.
		m_StartInvestigateTimer = 0.5f + UnityEngine.Random.value*0.4f;
		m_PreSearchTime = m_StartInvestigateTimer;
		m_AIEntity.SetForceFacePosWithin( m_InvestigatePos,0.99f);

		AddSuspect(_cause);
	}

	public override string ExtraDebugInfo()
	{

        float timeSinceLastRefresh = Time.timeSinceLevelLoad - m_TimeSuspiciousEventSeen;
		string debugInfo = " sus: " + m_Suspicion + " last seen time ago "+ timeSinceLastRefresh + " exit timer "+m_ExitTimer ;
		return debugInfo;
	}

	/// <summary>
	/// Decays suspicion when nothing is tracked, prunes suspects that can't be seen, feeds the
	/// visible ones back into AddSuspect, and acts once suspicion reaches 100.
	/// </summary>
	void UpdateSuspicionTargets()
	{
		AIEntity sawMe = null;

        // Decay needs no suspects and no movement child. It starts two seconds after the last
        // sighting at 25 per second, so a score of 50 reaches zero in 2 seconds; at zero it plays
        // the search animation and arms the exit animation.
        if (m_SuspicionTargets.Count == 0 && m_Suspicion > 0 && m_GotoInvestigate == null)
        {
            float timeSinceLastSeenTarget = Time.timeSinceLevelLoad - m_TimeSuspiciousEventSeen;
            if (timeSinceLastSeenTarget > 2)
            {
                m_Suspicion -= Time.deltaTime * 25;
                if (m_Suspicion <= 0)
                {
                    if (!(m_AIEntity is ValrafenAI))
                    {
                        if(!m_PlaySuspectEnterDone)
                        {
                            m_AIEntity.SetAnimTrigger(AIEntity.m_APSuspectSearch, true);
                            m_PlaySuspectEnterDone = true;
                        }

                        m_PlaySuspectExit = true;
                        if (DebugOptions.ms_DebugEnabled)
                            m_AIEntity.Log("trigger  m_APSuspectSearch true so set m_PlaySuspectExit true", 0);
                    }
                    m_Suspicion = 0;
                }
            }
        }

        float dangerRange = AIWorld.ms_StandardEnemyVisionRange;
		// The loop runs backward so RemoveAt keeps the indexes not yet visited valid.
		for ( int i = m_SuspicionTargets.Count-1; i >= 0 ; --i )
        {
			if ( m_SuspicionTargets[i] == null  || m_SuspicionTargets[i].transform == null)
            {
				m_SuspicionTargets.RemoveAt( i );
				// Losing the last suspect caps suspicion at 100. At exactly 100 the threshold
				// check below still runs, but with no suspect in view it only stops the state.
				if ( m_SuspicionTargets.Count == 0 && m_Suspicion > 100 )
					m_Suspicion = 100;
            }
			else if ( m_SuspicionTargets[i].m_UID.m_IgnoreMe || m_SuspicionTargets[i].m_ArrestGroup!= null || ! m_AIEntity.HasLOS( m_SuspicionTargets[i].transform, dangerRange, 1.2566371f, false,false,false, true) )
            {
                if (DebugOptions.ms_DebugEnabled)
					VelleZo.DrawArrow( m_Owner.position + Vector3.up, m_SuspicionTargets[i].transform.position + Vector3.up, Color.red, DebugLineType.Suspicion );

				m_SuspicionTargets.RemoveAt( i );
				if ( m_SuspicionTargets.Count == 0 && m_Suspicion > 100 )
					m_Suspicion = 100;
            }
			else
            {
				// Each visible suspect refreshes the exit timer; sawMe ends up as the lowest-index
				// visible suspect.
				m_ExitTimer = m_ExtendedSearch ? 1f : 0.5f;
				sawMe = m_SuspicionTargets[i];
				
                if (DebugOptions.ms_DebugEnabled)
                {
					Log ( " Set Exit timer because saw somone "+m_ExitTimer+" saw "+sawMe);
					VelleZo.DrawArrow( m_Owner.position + Vector3.up, m_SuspicionTargets[i].transform.position + Vector3.up, Color.green, DebugLineType.Suspicion );
				}
				AddSuspect( sawMe );
            }
		}

		// A live suspect in view is arrested when this AI can arrest, the suspect's own suspicion
		// is below 100 and it is outside a kill-on-sight area; in that case an unconscious suspect
		// is left alone. Otherwise it is attacked. Either way the state stops.
		if ( m_Suspicion >= 100 && !m_AllReadyAttacked )
        {
			if ( sawMe != null && !sawMe.m_Dead && !sawMe.m_CleanUp)
            {
				m_AllReadyAttacked = true;
                if ((m_AIEntity.m_AIAbilities & AIAbilities.CanArrest) != 0 && sawMe.GetSuspicion(m_AIEntity.m_Group) < 100 && !sawMe.m_UID.IsInKillOnSightArea()) // if 100, go straight to killing
                {
					if ( sawMe.m_Health.is_concious == true)
						m_AIEntity.GoArrest ( sawMe.transform);
                }
				else
					m_AIEntity.AIAttack( sawMe );
				
				ForceStop( false );
            }
            else
            {
                // With no live suspect in view, a dead one is told it has been investigated, then
                // the state stops.
                if (sawMe != null && sawMe.m_Dead)
                {
                    sawMe.m_Stack.HandleMessage( Message.CreateMessageCause ( EventMessageType.ACTION_BEEN_INVESTIGATED, sawMe.transform, null,0f,1f,16777215,false), true );
                }

                m_AllReadyAttacked = true;
                ForceStop(false);
            }
        }
	}

	/// <summary>
	/// Returns true for consumed messages; SHOT_FIRED only records a suspect and still returns
	/// false, as do unlisted types.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		switch ( _msg.m_Type )
		{
		// A shot fired by a same-group AI makes its weapon's target a suspect.
		case EventMessageType.SHOT_FIRED :
		{
			AIEntity seesEnemy = _msg.m_Cause.GetComponent<AIEntity>();
			if ( seesEnemy != null && seesEnemy.m_Group == m_AIEntity.m_Group )
            {
				Weapon weapon = seesEnemy.GetWeapon();
                if ( weapon != null )
                {
					Transform target = weapon.Get_target_transform();
					if ( target != null )
                    {
						AIEntity shootAtHim = target.GetComponent<AIEntity>();
						if ( shootAtHim != null )
                        {
							if ( ! m_SuspicionTargets.Contains( shootAtHim ) )
                            {
								m_SuspicionTargets.Add( shootAtHim );
								if (m_Suspicion==0)
                                {
									m_Suspicion = 1;
									m_TimeSuspiciousEventSeen = Time.timeSinceLevelLoad;
                                }
                            }
                        }
                    }
                }
			}
		}
			break;

		case EventMessageType.ANIM_FINISHED :
		{
			// The end of an animation starts the exit countdown.
			m_ExitTimer = m_ExtendedSearch ? 1f: 0.5f;
			if (DebugOptions.ms_DebugEnabled)
                Log( m_Owner.name+"suspect anim finished "+_msg.m_String+" set exit timer "+m_ExitTimer);
		}
			return true;

        case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
            // A noise redirects the current movement at a run and blocks further noise redirects
            // for 7 seconds. With no movement child it starts one instead, without setting the
            // block.
            if (m_NoNoiseDistrationUntil < Time.timeSinceLevelLoad)
            {

                if (m_GotoInvestigate != null)
                {
                    m_GotoInvestigate.m_MoveType = MoveType.RUN;
                    m_GotoInvestigate.UpdateDestination(_msg.m_Pos);
                    m_NoNoiseDistrationUntil = Time.timeSinceLevelLoad + 7;
                }
                else
                {
                    m_InvestigatePos = _msg.m_Pos;
                    m_GotoInvestigate = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_InvestigatePos, 3.5f, MoveType.RUN);
                    AddChild(m_GotoInvestigate);
                }
            }
            return true;

        // Area requests are consumed and ignored while this state runs.
        case EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA:
            return true;

        case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY :
        case EventMessageType.ACTION_NEED_TO_INVESTIGATE :
		{
			// A body request turns on extended search for the rest of the state. Either request
			// moves the target point to the cause and tracks it as a suspect.
			m_ExtendedSearch |= (_msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY);
			AIEntity cause = _msg.m_Cause.GetComponent<AIEntity>();
			m_InvestigatePos = _msg.m_Cause.position;
			if ( cause != null )
            {
				if ( ! m_SuspicionTargets.Contains( cause ) )
                {
					m_SuspicionTargets.Add( cause );
					if (m_Suspicion==0)
                    {
						m_Suspicion = 1;
						m_TimeSuspiciousEventSeen = Time.timeSinceLevelLoad;
                    }
                }
            }
			if (DebugOptions.ms_DebugEnabled)
				Log( GetName()+ " handle Message "+_msg.m_Type );
			return true;
		}
        default:
            break;

        }

        return false;
	}

	/// <summary>
	/// Visual cleanup when another state replaces this one, done only if the investigation had
	/// started.
	/// </summary>
	public override void OnReplaced(State state)
	{
        if ( m_Started )
        {
			m_AIEntity.RestoreShoulderLightColour();

			if (! (m_AIEntity is ValrafenAI) )
            {
				if (m_PlaySuspectExit)
                {
					m_AIEntity.SetAnimTrigger( AIEntity.m_APSuspectExit, true);
                }
            }
        }
	}

	public override void OnPush()
	{
		SetTaskImportance( ActionPriority.Investigating ); // less than GotoState, so if GotoState sets imporance at the same time it wins
		// The extended timer of -1 from the constructor becomes 0.1 here, so extended searches
		// start almost at once.
		if ( m_ExtendedSearch )
			m_StartInvestigateTimer = 0.1f;
	}
	
	/// <summary>
	/// Undoes StartInvestigate's combat blend, aim and light, and plays the exit animation if it is
	/// armed. On the server, an extended search whose cause is a dead AI then pushes a StateSearch
	/// and, for a non-civilian in a squad, tells the squad.
	/// </summary>
	protected override void DoPop()
	{
        if ( m_Started )
        {
            m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.3f, 0f);
            m_AIEntity.ClearAim();

			m_AIEntity.RestoreShoulderLightColour();

			if ( ! (m_AIEntity is ValrafenAI) )
			{
				if (m_PlaySuspectExit)
				{
					
					m_AIEntity.SetAnimTrigger( AIEntity.m_APSuspectExit, true);
				}
			}
		}

		if ( m_ExtendedSearch && m_Cause != null && m_Cause.GetComponent<AIEntity>() != null && m_Cause.GetComponent<AIEntity>().m_Dead && NetworkServer.active )
		{
			m_AIEntity.PushState(new StateSearch(m_AIEntity, 100));
			if (! (m_AIEntity is CivilianAI) && m_AIEntity.m_SquadID != 0)
			{		
				AIWorld.Get().AddMessage( Message.CreateMessageToSquad( EventMessageType.SQUAD_MEMBER_STARTS_SEARCH, m_Owner, m_Owner, m_AIEntity.m_SquadID, 80, 0.11f ) );
			}
		}

	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	/// <summary>
	/// Server-side arrival handling for the movement child: it retries an unreached goal, then
	/// walks the position list, then finishes.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		if ( NetworkClient.active && ! NetworkServer.active )
			return;	

		if ( _state == m_GotoInvestigate )
		{
			if (DebugOptions.ms_DebugEnabled)
				Log("Goto Arrived ");

			// An arrival out of range retries with the default GoToPoint settings, up to three
			// times per state.
			if (! m_GotoInvestigate.IsInRange())
			{
				if ( m_NavRetry++ < 3)
				{
					m_GotoInvestigate = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_InvestigatePos );
					AddChild( m_GotoInvestigate );
					return;
				}
			}

			m_GotoInvestigate = null;
			// With list A,B,C the constructor targets C. Arriving there pops C, then sets B and
			// pops it, leaving A. Arriving at B pops A and goes there. Arriving at A finds the
			// list empty and finishes.
			if(m_InvestigatePosList != null && m_InvestigatePosList.Count>0)
			{
				Vector3 currentInvestigate= m_InvestigatePosList[m_InvestigatePosList.Count-1];
				if(currentInvestigate==m_InvestigatePos)
				{
					m_InvestigatePosList.RemoveAt(m_InvestigatePosList.Count-1);
					if(m_InvestigatePosList.Count==0)
					{
						FinishInvestigate();
                        return;
					}
					else
					{
						currentInvestigate= m_InvestigatePosList[m_InvestigatePosList.Count-1];
					}
				}

				m_InvestigatePos=currentInvestigate;
				m_InvestigatePosList.RemoveAt(m_InvestigatePosList.Count-1);
				m_GotoInvestigate = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, m_InvestigatePos );
				AddChild( m_GotoInvestigate );					
				
			}
			else
			{
				FinishInvestigate();
			}
		}
	}

	/// <summary>
	/// Carries m_PlaySuspectExit to clients so their exit animation matches the server's.
	/// </summary>
	public override ExtraExitInfo GetExitInfo(){
		ExtraExitInfo info = new ExtraExitInfo();
		info.m_ExtraBool = m_PlaySuspectExit;
		if (DebugOptions.ms_DebugEnabled)
			Log("StateInvestigateSuspect SET network m_PlaySuspectExit " + info.m_ExtraBool);
		return info;
	}
	public override void UseExitInfo( ExtraExitInfo _exitInfo){
		if (DebugOptions.ms_DebugEnabled)
			Log("StateInvestigateSuspect Use network m_PlaySuspectExit " + _exitInfo.m_ExtraBool);
		m_PlaySuspectExit =  _exitInfo.m_ExtraBool;
	}

	/// <summary>
	/// Plays the search animation once and marks the exit animation to play when the state ends.
	/// Valrafen AI skips both.
	/// </summary>
	private void FinishInvestigate()
	{
		m_GotoInvestigate = null;

		m_AIEntity.SetRootMotion( true, true );
		if (! (m_AIEntity is ValrafenAI) )
        {
			// This check stops a second search trigger when decay has already armed the exit.
			if (! m_PlaySuspectExit)
            {
				if(!m_PlaySuspectEnterDone)
				{
					m_AIEntity.SetAnimTrigger( AIEntity.m_APSuspectSearch, true);
					m_PlaySuspectEnterDone = true;
				}

				m_PlaySuspectExit = true;

				if (DebugOptions.ms_DebugEnabled)
					m_AIEntity.Log("FinishInvestigate::trigger  m_APSuspectSearch true so set m_PlaySuspectExit true", 0);
			}
        }
	}

	/// <summary>
	/// Puts the AI into a yellow-lit, combat-blended alert pose on every peer, then on the server
	/// creates the movement child with a 3.5 arrival range.
	/// </summary>
	private void StartInvestigate(Vector3 _pos)
	{
		m_Started = true;
		m_AIEntity.SetDefaultStateOfWeapon();
		m_AIEntity.ClearAim();
		m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.1f, 0f);
		
		Color yellow = new Color(1, 0.7f, 0);
		m_AIEntity.SetShoulderLightColour(yellow);

		MoveType moveType = MoveType.WALK;
		// The AI runs if the search was caused by noise or the goal is more than 5 units away; at
		// 6 units it runs, at 4 it walks.
		if(m_WasCausedByNoise || (_pos - m_Owner.position).magnitude > 5)
		{
			moveType = MoveType.RUN;
		}
        
		if ( NetworkClient.active && ! NetworkServer.active )
			return;

		m_GotoInvestigate = new GoToPoint (m_Owner, m_AIEntity.m_Locomotion, _pos, 3.5f, moveType);
		AddChild( m_GotoInvestigate );
	}

	/// <summary>
	/// Returning false ends the state.
	/// </summary>
	public override bool Update()
	{
		// While the movement child has children of its own, everything else here waits.
		if (m_GotoInvestigate != null && m_GotoInvestigate.HasChildren())
			return true;

		if (m_PlaySuspectEnter)
        {
            m_AIEntity.SetAnimTrigger( AIEntity.m_APSuspectEnter, false);
            m_PlaySuspectEnter = false;
		}
		
		if (m_StartInvestigateTimer > 0)
		{
			m_StartInvestigateTimer -= Time.deltaTime;
			if ( m_StartInvestigateTimer <= 0)
            {
				float timeSinceTargetSeen = Time.timeSinceLevelLoad - m_TimeSuspiciousEventSeen;
				// When the delay runs out, a non-noise search ends if it has no sighting within
				// the pre-search window minus 0.1 seconds, its suspicion is under 50 and no list
				// points remain. For example, with a 0.7 second delay, no sighting for 0.6 seconds
				// ends it.
				if (m_WasCausedByNoise == false && timeSinceTargetSeen > m_PreSearchTime - 0.1f && m_Suspicion < 50 )
				{
					if(m_InvestigatePosList == null || m_InvestigatePosList.Count == 0)  // If origin was NOT noise or footsteps AND we have not seen anyone recently AND we do not have any more posisions to investigate THEN END THIS STATE
					{
						if (DebugOptions.ms_DebugEnabled)
							Log("not seen anyone for a while Exit m_ExtendedSearch " + m_ExtendedSearch);
						return false;
					}
				}

				// A cause transform takes priority over the stored point.
				if ( m_Cause == null )
					StartInvestigate(m_InvestigatePos);
				else
				{
					StartInvestigate(m_Cause.position);
				}
            }
        }

		// Clients stop here; the timers and outcomes run on the server only.
		if ( NetworkClient.active && ! NetworkServer.active )
			return true;

		if ( m_ExitTimer > 0 && m_GotoInvestigate == null)  // Just make sure we are not still traveling to our discovery which migth take longer than 1 sec !
        {
			m_ExitTimer -= Time.deltaTime;
			if ( m_ExitTimer <= 0 )
            {
				if (DebugOptions.ms_DebugEnabled)
					Debug.Log( " exit investigate suspicious because timed out m_ExtendedSearch "+m_ExtendedSearch);
				return false;
            }
		}

		UpdateSuspicionTargets();

		// The 5-second limit only counts while no child runs and the AI is alive and conscious.
		if ( HasChildren() || m_AIEntity.m_Dead || ! m_AIEntity.m_Concious )
			return true;

		m_Timer +=Time.deltaTime;
		
		if ( m_Timer > 5 )
		{
			if (DebugOptions.ms_DebugEnabled)
				Log("5 second search over");

			return false;
		}
		return true;
	}
}
