/*
 * Makes an AI stop and face a target or a position for a set time, and optionally flee from that
 * point afterwards, or as soon as a message of an early type arrives. On the server the
 * constructors send an RPC so that clients build the same state. Only the server counts down the
 * time and replaces the state; clients just apply the facing.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateLookAt : State
{
    public UID m_LookAtTarget;
    public Vector3 m_LookAtPos;

    float m_Time;
    public GraphNode m_Last = null;
    bool m_ThenFlee;

    bool m_SetLook = false;

    public StateLookAt( Transform _owner, UID _target, float _time, bool _thenFlee ) : base( _owner )
    {
        if( NetworkServer.active )
        {
            // Sends the target's network id, or 0 when there is no target.
            m_AIEntity.CallRpcIDStateLookAt( m_NID, _target == null ? 0 : _target.GetComponent<UID>().GetNID(), _time, _thenFlee );
            m_Networked = true;
        }

        m_ThenFlee = _thenFlee;
        m_LookAtTarget = _target;
        if ( m_LookAtTarget != null )
        {
            // The position is sampled only once; Update faces this stored point, not wherever the
            // target later moves.
            m_LookAtPos = m_LookAtTarget.transform.position;
        }
        m_Time = _time;
    }

    public StateLookAt( Transform _owner, Vector3 _pos, float _time, bool _thenFlee ) : base( _owner )
    {
        if ( NetworkServer.active )
        {
            m_AIEntity.CallRpcIDStateLookAtPos( m_NID, _pos, _time, _thenFlee );
            m_Networked = true;
        }

        m_ThenFlee = _thenFlee;
        m_LookAtPos = _pos;
        m_Time = _time;
    }

    public override bool HandleMessage( Message _msg )
    {
        if ( m_ThenFlee )
        {
            // Message types ordered before FUNCTIONAL (the world's events) trigger an immediate
            // flee from the look point.
            if ( (int)_msg.m_Type < (int)EventMessageType.FUNCTIONAL ) 
            {
                ReplaceState( new StateFlee( m_Owner, m_LookAtPos, 0.0f, 30.0f ) );
                return true;
            }
        }
        return false;
    }
    public override void OnReplaced( State _state  )
    {
    }

    public override void OnPush()
    {
        // Halts movement; Update forces the facing only once the nav status reports K_AT_TARGET.
        m_AIEntity.m_Locomotion.Stop( true, null, false );
    }


    protected override void DoPop()
    {
        // Undoes the forced facing and the aim set while looking.
        m_AIEntity.m_ForceFaceDir = false;
        m_LookAtTarget = null;
        m_AIEntity.ClearAim();
    }

    public override bool OnResume( State _state )
    {
        return true;
    }

    public override string ExtraDebugInfo()
    {
        VelleZo.DrawLine( m_Owner.position, m_LookAtPos, Color.cyan, DebugLineType.GunAim );

        Vector3 dir = m_Owner.transform.position - m_LookAtPos;
        float dist = dir.magnitude;

        return " dist " + dist + " m_Time " + m_Time;
    }


    public override void OnChildComplete( State _state )
    {

    }


    public override bool Update()
    {
        // m_SetLook makes sure the face position is set only once.
        if ( !m_SetLook && m_AIEntity.m_Locomotion.GetNavStatus() == NavStatus.K_AT_TARGET )
        {
            m_SetLook = true;
            m_AIEntity.SetForceFacePos( m_LookAtPos, false );
        }

        // Clients only face the point; the timer and the flee decision run on the server.
        if ( NetworkClient.active && !NetworkServer.active )
        {
            return true;
        }

        m_Time -= Time.deltaTime;

        if ( m_Time < 0.0f )
        {
            if ( m_ThenFlee )
            {
                if ( DebugOptions.ms_DebugEnabled )
                {
                     Log(" flee after look");
                }
                // Flees from the look point with the same arguments HandleMessage uses; without
                // m_ThenFlee, the expired state returns false instead.
                ReplaceState( new StateFlee( m_Owner, m_LookAtPos, 0.0f, 30.0f ) );
                return true;
            }
            return false;
        }

        return true;
    }

}
