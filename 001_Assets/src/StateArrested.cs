/*
 * The suspect's side of an arrest: a movement-layer state that holds the entity in arrested and
 * submit poses while the arrest group directs it. It first waits, for a time set by its path,
 * range or wait flag. Follow then supplies an exit point, and after a short stand-up delay Update
 * pushes a GoToPoint child there. OnChildComplete reports that arrival to the group and then idles
 * for the end message. A one-time ACTION_ARREST_GOTOPOINT instead walks it near the group's
 * position. DoPop settles the outcome: without compliance it starts resisting, otherwise its
 * wanted level drops, it leaves the group and it notifies the cop.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateArrested : State
{
    INavAgent m_NavMeshAgent;
    Vector3 m_Dest;
    /// <summary>
    /// The constructor's range plus 0.25, added to the stopping distance in IsInRange.
    /// </summary>
    public float m_DestRange;
    MoveType m_MoveType;
    bool m_Stopping;
    /// <summary>
    /// Starts at a random value from 0 to 4 and is incremented by each waiting-free Update.
    /// </summary>
    int m_UpdateTick;
    public bool m_StopOnExit;
    bool m_DidNav;
    /// <summary>
    /// Exit point saved by Follow and used only when the stand-up delay runs out.
    /// </summary>
    Vector3 m_DestDelay;
    /// <summary>
    /// Seconds left to idle. While it is positive, Update does nothing else, and a positive value
    /// is required for ACTION_ARREST_GOTOPOINT.
    /// </summary>
    float m_Wait;
    AIEntity m_Cop;
    /// <summary>
    /// Set when the cop reports the arrest finished, so DoPop does not send
    /// ACTION_ARRESTED_FINISHED back to it.
    /// </summary>
    bool m_CopFinished;
    ArrestGroup m_ArrestGroup;

    /// <summary>
    /// Chooses DoPop's branch. It is set by Finish, a slap or arrival at the final exit; without it
    /// DoPop starts resisting.
    /// </summary>
    bool m_Complied;
    float m_StandUpDelay;
    /// <summary>
    /// Countdown to turning on the submit animation.
    /// </summary>
    float m_SetSubmitTimer;

    public GraphNode m_ExitNode;
    /// <summary>
    /// Set once the final exit is reached; Update then idles until a message ends the state.
    /// </summary>
    bool m_WaitForEndMessage;
    float m_SlapTimer;
    /// <summary>
    /// Lets ACTION_ARREST_GOTOPOINT act only once.
    /// </summary>
    bool m_DoneGotoPoint;
    /// <summary>
    /// Separates the exit walk from the GOTOPOINT walk in OnChildComplete; it is cleared on
    /// arrival.
    /// </summary>
    GoToPoint m_FinalExitPath;

    public StateArrested(Transform _owner, INavAgent _agent, Vector3 _pos, float _range, NavMeshPath _path, AIEntity _cop, bool _wait, ArrestGroup _arrestGroup, bool _andClearCommands = false) : base(_owner)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateArrested(m_NID, _pos, _range, (_cop != null) ? _cop.m_UID.GetNID() : 0, _wait, _andClearCommands);
            m_Networked = true;
        } 

        m_ArrestGroup = _arrestGroup;
        m_AIEntity.m_ArrestGroup = _arrestGroup;
        m_Cop = _cop;
        // Random.value lies in 0 to 1, so submit starts after 1 to 4 seconds.
        m_SetSubmitTimer = 1.0f + Random.value * 3.0f;
        // The combat blend is removed and its value forced to 1 so the arrested clip plays.
        m_AIEntity.RemoveAnimBlend(AIEntity.m_APInCombat); //to get arrested clip
        m_AIEntity.SetAnimValueFloat(AIEntity.m_APInCombat, 1.0f, false);

        m_StopOnExit = true;
        m_Layer = StateLayer.MOVEMENT;
        m_Dest = _pos;
        m_NavMeshAgent = _agent;
        m_MoveType = MoveType.WALK;
        m_UpdateTick = Random.Range(0, 5);
        m_DestRange = _range + 0.25f;
        m_Stopping = false;
        // With no path the agent is stopped and the range doubles as the wait in seconds, so a
        // range of 2 waits 2 s. With a path the wait is 1 s, and the wait flag makes it 10000 s,
        // which in effect lasts until Follow zeroes it.
        if (_path == null)
        {
            m_NavMeshAgent.Stop(true, null, false);
            m_Wait = _range;
        }
        else
        {
            m_Wait = 1.0f;
        }
        if(_wait)
        {
            m_Wait = 10000.0f;
        }
    }
    /// <summary>
    /// Ends the arrest as complied. When the caller has already removed the entity from the group,
    /// the group reference is dropped so later group calls skip it.
    /// </summary>
    public void Finish(GraphNode _exitNode, bool _removedFromArrestGroup)
    {

        if(DebugOptions.ms_DebugEnabled)
        {
            Log(GetName() + " Finished arrest at Graph Node " + _exitNode);
        }
        m_ExitNode = _exitNode;
        m_Complied = true;
        m_NavMeshAgent.Stop(true, null, false);
        ForceStop();
        if(_removedFromArrestGroup)
        {
            m_ArrestGroup = null;
        }
    }
    /// <summary>
    /// Zeroing m_Wait ends the idle, and Update pushes the exit walk after a random 0 to 0.5 s
    /// stand-up delay.
    /// </summary>
    public void Follow(NavMeshPath _path, Vector3 _dest)
    {
        Log(GetName() + " Start Follow path to exit point " + _dest);
        m_StandUpDelay = Random.value * 0.5f;
        m_Dest = _dest;
        m_Wait = 0.0f;
        m_DestDelay = m_Dest;

    }

    public override bool HandleMessage(Message _msg)
    {
        switch(_msg.m_Type)
        {
            case EventMessageType.ACTION_STOP:
                {
                    if(DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + "StateArrested HandleMessage ACTION_STOP");
                    }
                    m_NavMeshAgent.Stop(true, null, false);//stops stupidpatrol
                    ForceStop();
                    return false;
                }
                
            case EventMessageType.ACTION_CHANGE_COVER:
                {
                    // Leaves the agent running when the state pops, so the next navigation is not
                    // cancelled.
                    m_StopOnExit = false;
                    return false;
                }
            case EventMessageType.ACTION_NAVIGATION_ARRIVED:
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + "StateArrested HandleMessage ACTION_NAVIGATION_ARRIVED");
                    }
                    ForceStop();
                    return true;
                }
            case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + "StateArrested HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR");
                    }
                    ForceStop();
                    return false;
                }
            case EventMessageType.ACTION_EXIT_VEHICLE:
                {
                }
                break;
            case EventMessageType.ACTION_ARREST_FINISHED:
                {
                    m_CopFinished = true;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + "StateArrested HandleMessage ACTION_ARREST_FINISHED");
                    }
                    ForceStop();
                    return true;
                }
                case EventMessageType.ACTION_ARREST_GOTOPOINT:
                {
                    // Ignored without a group, after a walk has already been done, while a child
                    // runs, or once waiting has ended.
                    if(m_ArrestGroup == null)
                    {
                        return true;
                    }
                    if (m_DoneGotoPoint )
                    {

                        return true;
                    }
                    if(HasChildren())
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log("StateArrested ignore ACTION_ARREST_GOTOPOINT because we are doing something" + m_Children[0] );
                        }
                        return true;
                    }
                    if(m_Wait <= 0.0f)
                    {
                        Debug.LogError("StateArrested arrest gotopoint message but not waiting", m_Owner.gameObject);
                        return true;
                    }
                    m_ArrestGroup.StartFakeEscorted(m_AIEntity);
                    m_DoneGotoPoint = true;
                    // Walks to a random point within 2 of the group's position, arriving within
                    // 0.5.
                    Vector3 To = AIEntity.GetRandomPos(m_ArrestGroup.GetPos(), 2.0f);
                    GoToPoint newState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, To, 0.5f, MoveType.NONE, false);
                    AddChild(newState, true);
                    return true;
                }

                case EventMessageType.ACTION_ARRESTEE_SLAPPED:
                {
                    // A slap drops the submit pose, enables root motion and counts as compliance,
                    // and Update ends the state after 5 s.
                    m_AIEntity.SetAnimValue(AIEntity.m_APSubmit, false);
                    m_AIEntity.SetRootMotion(true, false);
                    m_SlapTimer = 5.0f;
                    m_Complied = true;// emulate compliance 
                    return true;
                }
            case EventMessageType.ACTION_ABOUT_TO_FLEE:
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_Owner.name + "ForceStop StateArrested ACTION_ABOUT_TO_FLEE");
                    }
                    // DoPop is called directly here as well as through ForceStop.
                    ForceStop();
                    DoPop();
                    return false;
                }
            // Being shot is consumed with no reaction.
            case EventMessageType.BEEN_SHOT:
                {
                     return true;
                }
        }
        return false;
    }

    public override void OnChildComplete(State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        // Reaching the exit point marks compliance, tells the group, then waits for the end
        // message.
        if (_state == m_FinalExitPath )
        {
            m_Complied = true;
            m_WaitForEndMessage = true;
            m_ArrestGroup.ArrivedAtDest(m_AIEntity);
            m_FinalExitPath = null;
        }
        else if (_state is GoToPoint)
        {
            //started state arrested go to point (to exit scene)
            m_AIEntity.m_ArrestTimer = 0.0f;
            m_ArrestGroup.StartWaiting(m_AIEntity);
            m_AIEntity.SetAnimValue(AIEntity.m_APArrested, true);
            m_AIEntity.SetAnimValue(AIEntity.m_APSubmit, false);
        }
       
        else
        {
            Debug.LogError(" should only have Escort as child state");
        }
    }

    public override void OnForceStop()
    {
        if(DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner.name + "  StateArrested OnForceStop");
        }
        m_NavMeshAgent.Stop(true, null, false);
    }
    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
        // Sets NoPingSuspicion, which DoPop clears again, and resets the cover animation
        // parameters.
        SetTaskImportance(0.4f);
        m_AIEntity.m_Flags |= EntityFlags.NoPingSuspicion;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner.name + "State Arrested OnPush" + GetName());
        }
        m_AIEntity.CheckAutoReload();
        SetMoveType();

        m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, false);
        m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);

    }
    protected override void DoPop()
    {
        m_AIEntity.m_Flags &= ~EntityFlags.NoPingSuspicion;
        if (m_StopOnExit)
        {
            m_NavMeshAgent.Stop(true, null, false);//just before a goto nav set
        }
       
        m_AIEntity.SetAnimValue(AIEntity.m_APSubmit, false, false);
        m_AIEntity.SetAnimValue(AIEntity.m_APArrested, false, false);

        if (!m_Complied)
        {
            Log(" We resist arrest");
            if(m_ArrestGroup != null)
            {

                m_ArrestGroup.StartResisting(m_AIEntity);
            }
        }
        else
        {
            // Each compliant arrest lowers the wanted level by 1 within 0 to 4, so 3 becomes 2 and
            // 0.5 becomes 0.
            m_AIEntity.WantedTotal = Mathf.Clamp(m_AIEntity.WantedTotal - 1, 0.0f, 4.0f);
            if(m_ArrestGroup != null)
            {
                m_ArrestGroup.RemovePerp(m_AIEntity, true, false);
            }

            m_AIEntity.RemoveAnimBlend(AIEntity.m_APInCombat); //to get arrested clip
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APInCombat, 0.0f, false);
            m_AIEntity.ClearAim();
            if (m_Cop != null && !m_CopFinished )
            {
                m_Cop.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_ARRESTED_FINISHED, m_Cop.transform, null, 0.0f, 1.0f, Message.AllGroups, false), true);
            }
        }
    }
    public override bool OnResume(State _state)
    {
        Log(m_Owner.name + GetName() + "  OnResume from state" + _state + " did nav " + m_DidNav + " set dest " + m_Dest);
        SetMoveType();
        // Warps the agent to the entity's current position so navigation matches where a child
        // walk left it.
        m_NavMeshAgent.Warp(m_Owner.position);
        return true;
    }

    public override string ExtraDebugInfo()
    {
        string txt = "stopping " + m_Stopping + " nav status " + m_NavMeshAgent.GetNavStatus() + " rd " + m_NavMeshAgent.RemainingDistance() + " < stopdist? " + m_NavMeshAgent.GetStoppingDistance() +" +range " + m_DestRange ;
        return txt;
    }

    public override bool Update()
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        // Holding a weapon ends the state, and DoPop treats that as resisting unless compliance
        // was already set.
        if(m_AIEntity.GetWeapon() != null)
        {
            Log(" Resist due to gun out");
            return false;
        }
        // While a slap timer runs, nothing else updates. For example, 5 s counts down and the
        // state ends once it drops below 0.
        if(m_SlapTimer > 0.0f)
        {
            m_SlapTimer -= Time.deltaTime;
            if(m_SlapTimer <0.0f)
            {
                Log(" Slap Timer expired so exit state " + GetName());
                return false;

            }
            return true;
        }
        if(m_WaitForEndMessage)
        {
            return true;
        }
        if (m_SetSubmitTimer > 0.0f)
        {
            m_SetSubmitTimer -= Time.deltaTime;
            if (m_SetSubmitTimer < 0.0f)
            {
                Log(" Submit Timer ended");
                m_AIEntity.SetAnimValue(AIEntity.m_APSubmit, true);
            }
        }

        // When the stand-up delay expires, the combat and arrested poses are cleared, submit is
        // rescheduled for 2 s, and the exit walk is pushed toward a random point within 2 of
        // m_DestDelay.
        if(m_StandUpDelay > 0.0f)
        {


            m_StandUpDelay -= Time.deltaTime;
            if(m_StandUpDelay < 0.0f)
            {
                Log(" m_StandUpDelay ended set Path");
                m_AIEntity.RemoveAnimBlend(AIEntity.m_APInCombat); //to get arrested clip
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APInCombat, 0.0f, false);
                m_AIEntity.ClearAim();
                m_AIEntity.SetAnimValue(AIEntity.m_APArrested, false);
                m_SetSubmitTimer = 2.0f;
                Vector3 To = AIEntity.GetRandomPos(m_DestDelay, 2.0f);
                m_FinalExitPath = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, To, 0.5f, MoveType.NONE, false);
                AddChild(m_FinalExitPath, true);
            }

            return true;
        }

        // Ends the state once the entity's arrest timer exceeds 5; OnChildComplete resets that
        // timer after the GOTOPOINT walk.
        if( m_AIEntity.m_ArrestTimer > 5.0f)
        {
            Log("Arrest timer >5.0f End " + GetName());
            return false;
        }
        if(m_Wait > 0.0f)
        {
            m_Wait -= Time.deltaTime;
            return true;//keep state alive and waiting until direction is given
        }

        m_UpdateTick++;

        return true;
    }
    public bool IsInRange()
    {
        // In range when the remaining distance is below the stopping distance plus m_DestRange, so
        // a stop of 0.5 with a range of 1.75 allows under 2.25.
        bool res = m_NavMeshAgent.RemainingDistance() < m_NavMeshAgent.GetStoppingDistance() + m_DestRange;
        if(res)
        {
            Log(" Is In Range true " + m_NavMeshAgent.RemainingDistance() + " < stopdist " + m_NavMeshAgent.GetStoppingDistance() + " range " + m_DestRange);
        }


        return res;
    }
    void SetMoveType()
    {
        // The constructor sets WALK, so the move type is always applied unless it has been changed
        // to NONE.
        if (m_MoveType != MoveType.NONE)
        {
            AIEntity p = m_Owner.GetComponent<AIEntity>();
            p.SetMoveType(m_MoveType);
        }
    }
};
