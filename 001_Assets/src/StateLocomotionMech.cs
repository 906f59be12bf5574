/*
 * Turns a giant mech toward its steering direction in discrete animated turns rather than steering
 * smoothly. SetRotationAndLean measures the signed yaw between the mech's forward and the steer
 * direction. Larger angles start a turn animation through the direction parameter, and small
 * errors are corrected with delayed fixed rotations. A move speed is set only when the mech is
 * already roughly aligned. m_WaitForTurn keeps a second turn from being requested until a
 * turn-tagged animation starts, and SetDestination clears it.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;

public class StateLocomotionMech : StateLocomotion
{
    /// <summary>
    /// Set when a turn animation is requested, and cleared once a turn-tagged state is current or
    /// next; while it is set, no new turn is chosen.
    /// </summary>
    bool    m_WaitForTurn;
    float m_Timer;

    public StateLocomotionMech( AIEntity _owner ) : base(_owner)
    {

    }


    public override bool Update()
    {
        base.Update();

        return true;
    }

    protected override void SetRotationAndLean( Vector3 _steerDir, Vector3 _deltaToNextWaypoint, AnimatorStateInfo _info,float _remainingDistance  )
    {
        // Rotation to steer direction
        Vector3 dir1 = transform.forward;
        Vector3 dir2 = _steerDir;
        dir1.y = 0;
        dir2.y = 0;

        dir1.Normalize();
        dir2.Normalize();

        VelleZo.DrawLine( transform.position + Vector3.up * 1.0f, transform.position + Vector3.up * 1.0f + transform.forward * 3.0f, Color.magenta, DebugLineType.Locomotion );

        Vector3 cross = Vector3.Cross( dir1, dir2 );
        // Clamped so that float error cannot push Acos outside its domain.
        float value = Mathf.Clamp( Vector3.Dot( dir1, dir2 ), -1.0f, 1.0f );
        float rotation = 0.0f;
        float theta = Mathf.Acos( value );

        // Angles under 0.01 radians count as straight ahead; otherwise the angle becomes degrees,
        // signed by cross.y. Example: forward +z and steer +x give cross.y 1, so +90.
        if ( Mathf.Abs( theta ) > 0.01f )
        {
            rotation = theta / Mathf.PI;         

            if ( cross.y < 0.0f )
                rotation = -rotation;
        }

        rotation *= 180.0f;

        GiantMechAI giantMechAI = m_AIEntity as GiantMechAI;

        AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo( 0 );
        AnimatorStateInfo info2 = m_Animator.GetNextAnimatorStateInfo( 0 );

        bool turn;

 
        // A new turn is chosen only outside turn animations and while FaceDirection is not already
        // rotating.
        if ( !(info.IsTag( "turn" )) && !(info2.IsTag( "turn" )))
        {
            turn = false;
            if ( !m_WaitForTurn && m_Owner.GetComponent<FaceDirection>().m_RotAngle == 0.0f )
            {
                // From 15 to 45 degrees the 30-degree turn plays and the rest becomes a delayed
                // fixed rotation: 20 gives extra -10, and -40 gives extra -10, so animation plus
                // extra equals the measured angle.
                if ( Mathf.Abs( rotation ) > 15.0f && Mathf.Abs( rotation ) < 45.0f )
                {
                    float extra = 0;

                    if ( rotation < 0.0f )
                    {
                        extra = 30.0f + rotation;
                        Log( "-ve Add Extra Turn  from " + rotation + " Extra: " + extra );
                        rotation = -30.0f;
                    }
                    else
                    {
                        extra = -(30.0f - rotation);
                        Log( "+ve Add Extra Turn  from " + rotation + " Extra: " + extra );
                        rotation = 30.0f;
                    }

                    m_AIEntity.SetFixedRotationBy( extra * Mathf.PI / 180.0f, giantMechAI.m_DelayBeforeApplyTurn );
                    m_WaitForTurn = true;
                    turn = true;
                    Log( " set anim direction " + rotation + " plus extra turn " + extra * Mathf.PI / 180.0f );
                    m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, rotation );
                }
                else if ( Mathf.Abs( rotation ) >= 30.0f )
                {
                    m_WaitForTurn = true;
                    turn = true;
                    Log( " set anim direction " + rotation );
                    m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, rotation );
                }
                else
                {
                    Log( " set anim direction 0.0f becaus its " +  rotation );
                    m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, 0.0f );
                }
            }
        }
        else
        {
            // The requested turn is playing, so the wait ends and the direction parameter goes
            // back to 0.
            turn = true;
            m_WaitForTurn = false;
            Log( " set anim direction 0.0f and m_WaitForTurn = false" );
            m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, 0.0f );
        }

        // set animation values
        if( ( Mathf.Abs( rotation ) < 15.0f ) && !turn )
        {
            if ( m_LastMoveSpeed == 0.0f )
            {
                Log( " start moving direction error " + rotation );
            }
            // Residual error over 0.1 degrees is removed by a delayed fixed rotation, converted to
            // radians.
            if ( Mathf.Abs( rotation ) > 0.1f && m_Owner.GetComponent<FaceDirection>().m_RotAngle == 0.0f )
            {
                m_AIEntity.SetFixedRotationBy( rotation * Mathf.PI / 180.0f, giantMechAI.m_DelayBeforeApplyTurn );
                Log( " fix direction error " + rotation );
            }
            SetMoveSpeedDir( _steerDir );
            Log( " set anim direction 0.0f but is actually" + rotation + " m_WaitForTurn " + m_WaitForTurn );
            m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, 0.0f );
            m_WaitForTurn = false;
        }
        else
        {
      
            SetMoveSpeed( 0.0f ,true );
        }

      
    }

    public override void SetDestination( Vector3 _dest, bool _useNearestPointOnNavMesh, bool _ignoreNavMesh, State _fromState, NavMeshPath _path = null )
    {
        base.SetDestination( _dest, _useNearestPointOnNavMesh, _ignoreNavMesh, _fromState, _path );

        // A new destination may need a new turn, so a wait left over from the old path must not
        // block it.
        m_WaitForTurn = false;
    }

 }
