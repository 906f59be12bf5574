/*
 * Runs a mini mech's suicide attack: it moves toward the target, lights a fuse once within 2 m,
 * and ends the state when the charge time has passed. Every message is consumed, and CanPushState
 * refuses other states once charging has begun. A pure client never pushes the move. Only the
 * server starts the fuse through ExplodeOnDeath, which supplies the charge time and is mirrored to
 * clients by RPC.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateMiniMechExplosiveAttack : State
{
    private Transform m_Target;
    private INavAgent m_INavAgent;
    private float m_Range = 2f;

    /// <summary>
    /// Default wait before the state ends. On the server, StartCharge replaces it with the fuse
    /// time from ExplodeOnDeath.
    /// </summary>
    private float m_ChargeTime = 3f;

    private float m_Timer;
    private ExplodeOnDeath m_ExplodeOnDeath;

    private bool m_IsCharging = false;

    public StateMiniMechExplosiveAttack(Transform _owner, INavAgent _agent, Transform _target, ExplodeOnDeath _ExplodeOnDeath )
        : base(_owner, false, 0)
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateMiniMechExplosiveAttack(m_NID, (_target != null) ? _target.GetComponent<NetworkIdentity>().netId.Value : 0);
            m_Networked = true;
        }

        m_INavAgent = _agent;
        m_Target = _target;
        // Without an explicit component, the first ExplodeOnDeath found on the owner or its
        // children is used.
        if (_ExplodeOnDeath == null)
        {
            m_ExplodeOnDeath = m_Owner.GetComponentInChildren<ExplodeOnDeath>();
        }
        else
        {
            m_ExplodeOnDeath = _ExplodeOnDeath;
        }
	}

    public override bool HandleMessage(Message _msg)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log( GetName() + " ignores message " + _msg.m_Type + "  from " + _msg.m_Cause );
        }        
        // Returns true for every message, consuming all of them.
        return true;
    }

    public override void OnForceStop()
    {

    }
    public override void OnReplaced(State _state)
    {

    }
    /// <summary>
    /// Raises the task importance to IgnoreAllElse for the whole attack.
    /// </summary>
    public override void OnPush()
    {
        UnityEngine.Debug.Log("PUSH: StateMiniMechExplosiveAttack");
        SetTaskImportance(ActionPriority.IgnoreAllElse);
    }

    protected override void DoPop()
    {

    }

    public override void OnChildComplete(State _state)
    {
        // Any child finishing, including a move that never got in range, starts the fuse if it is not already lit.
        if (!m_IsCharging)
        {
            StartCharge();
        }
    }

    /// <summary>
    /// Stops 0.25 m inside the 2 m range, at 1.75 m, so arriving satisfies IsInRange.
    /// </summary>
    private void PushGoTo()
    {
        if ( NetworkClient.active && !NetworkServer.active )
        {
            return;
        }

        AddChild(new GoToTransform(m_Owner, m_INavAgent, m_Target, m_Range - 0.25f, 2.0f, Vector3.zero, MoveType.RUN, false, true),  true);
    }

    /// <summary>
    /// Sets the flag on every peer. Only the server starts the charge animation, lights the fuse,
    /// takes its duration, and sends RPCs for the fuse and for a lerp to the current position over
    /// that time.
    /// </summary>
    private void StartCharge()
    {
        m_IsCharging = true;
        if (NetworkServer.active)
        {
            m_AIEntity.SetAnimValue(AIEntity.m_APCharge, true);
            m_ChargeTime = m_ExplodeOnDeath.StartFuse();
            m_AIEntity.CallRpcStartSelfExplodeFuse();
            m_AIEntity.CallRpcLerpTo(m_AIEntity.transform.position, m_ChargeTime);
        }
    }

    /// <summary>
    /// Before charging, it starts charging when in range or pushes a move when no child is running.
    /// Once charging, it counts up and ends the state when the charge time is reached.
    /// </summary>
    public override bool Update()
    {
        if (!m_IsCharging)
        {
            if (IsInRange())
            {
                StartCharge();
            }
            else if (!HasChildren())
            {
                PushGoTo();
            }
        }
        else
        {
            m_Timer += Time.deltaTime;
            if (m_Timer >= m_ChargeTime)
            {
                return false;
            }
        }

        return true; // keep going.
    }

    public void OnPoppedCallback(State _state)
    {
    }


    private bool IsInRange()
    {
        return ((m_Owner.position - m_Target.position).magnitude < m_Range);
    }

    public override bool CanPushState(State s)
    {
        if (m_IsCharging)
        {
            return false;
        }
        return true;

    }
}
