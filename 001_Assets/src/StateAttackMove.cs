/*
 * Attack-move on the movement layer. The state walks to a destination through a GoToPoint child,
 * and when a countdown of updates expires it searches within weapon range, 25 without a weapon,
 * for a conscious attackable target in line of sight. A hit stops the walk and pushes a Shoot
 * child; a miss schedules another search and resumes walking. A finished shot triggers a reload if
 * needed and brings the next search sooner, while reaching the destination ends the state. Clients
 * only mirror it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateAttackMove : State
{
    INavAgent m_NavMeshAgent;
    Vector3 m_Dest;
    float m_DestRange;
    MoveType m_MoveType;
    StateReload m_Reload;
    GoToPoint m_GoToState;
    /// <summary>
    /// Updates left before the next target search; at 0 no search is scheduled.
    /// </summary>
    int m_CheckCounter = 0;

    public StateAttackMove(Transform _owner, INavAgent _agent, Vector3 _pos, float _range, MoveType moveType = MoveType.NONE) : base(_owner)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateAttackMove(m_NID);
            m_Networked = true;
        } 

        m_Layer = StateLayer.MOVEMENT;
        m_Dest = _pos;
        m_NavMeshAgent = _agent;
        m_MoveType = moveType;
        m_DestRange = _range;
        // Starting at 1 makes the first Update search at once.
        m_CheckCounter = 1;
    }
    /// <summary>
    /// Sets only the agent, so the counter stays 0 and no search happens until a child completes.
    /// </summary>
    public StateAttackMove(Transform _owner, INavAgent _agent) : base(_owner)
    {
       m_NavMeshAgent = _agent;
    }
    public override void OnForceStop()
    {
    }
    public override void OnReplaced(State _state)
    {
    }

    public override void OnPush()
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }
        PushGoTo();
    }
    protected override void DoPop()
    {
        m_NavMeshAgent.Stop(true, null, false);
        m_Reload = null;
    }
    void Reload()
    {
        AddChild(m_Reload = new StateReload(m_Owner, null), true);
    }
    public override void OnChildComplete(State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }
        if (_state == m_Reload)
        {
            m_Reload = null;
            return;
        }
        else if (_state.GetType() == typeof(Shoot))
        {
            Shoot shoot = _state as Shoot;
            if (shoot.m_Reload)
            {
                Reload();
            }
            // After a shot the next search comes in 2 to 9 updates, since the integer maximum is
            // exclusive.
            m_CheckCounter = Random.Range(2, 10);
        }
        else if (_state.GetType() == typeof(GoToPoint) && ((GoToPoint)_state).IsInRange())
        {
            ForceStop();
        }
        // Any other completion with no search pending schedules one in 10 to 29 updates.
        if (m_CheckCounter <= 0)
        {
            m_CheckCounter = Random.Range(10, 30);
        }
    }
    void PushGoTo()
    {
        m_GoToState = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_Dest, m_DestRange, m_MoveType, false);
        AddChild(m_GoToState, true);
    }
    void PushShoot(Transform target)
    {
        if (m_GoToState != null)
        {
            m_GoToState.ForceStop();
            m_GoToState = null;
        }
        AddChild(new Shoot(m_Owner, target), true);
    }
	public override bool Update()
	{
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        // Counting pauses while a reload child runs.
        if (m_CheckCounter > 0 && m_Reload == null)
        {
            m_CheckCounter--;
            if (m_CheckCounter <= 0)
            {
                // When the upper body is already shooting, the counter stays at 0 until a child
                // completion rearms it.
                if(!(m_AIEntity.m_Stack.Peek(StateLayer.UPPERBODY) is Shoot))
                {
                    AIWorld world = Manager.GetAIWorld();
                    float rangeFind = 25.0f;
                    Weapon weapon = m_AIEntity.GetWeapon();
                    if (weapon != null)
                    {
                        rangeFind = weapon.Get_range();
                    }
                    List<UID> group = world.FindGroup(AIWorld.m_AttackableGroupIDMask, m_Owner.position, rangeFind, null);
                    UID target = null;
                    // Takes the first conscious member in line of sight in list order, not the
                    // nearest one.
                    foreach (var m in group)
                    {
                        Health health = m.GetComponent<Health>();
                        if (health != null && health.is_concious)
                        {
                            if (m_AIEntity.HasLOS(m.transform, rangeFind, Mathf.PI * 2.0f, false, false, false, false))
                            {
                                target = m;
                                break;
                            }
                        }
                    }
                    if (target != null)
                    {
                        PushShoot(target.transform);
                    }
                    else
                    {
                        m_CheckCounter = Random.Range(10, 30);
                        if (m_GoToState == null)
                        {
                            PushGoTo();
                        }
                    }
                }
            }   
        }
        return true;
    }
    /// <summary>
    /// Repeats OnChildComplete's Shoot and GoToPoint handling, without the reload.
    /// </summary>
    public void OnPoppedCallback(State _state)
    {
        if (_state.GetType() == typeof(Shoot))
        {
            m_CheckCounter = Random.Range(2, 10);
        }
        else if (_state.GetType() == typeof(GoToPoint) && ((GoToPoint)_state).IsInRange())
        {
            ForceStop();
        }
    }

};
