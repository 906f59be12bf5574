/*
 * Turns a biped toward a steering direction and reports the turn to its animator. It measures the
 * signed horizontal angle between the current facing and the steer direction, and writes that
 * angle divided by π (so −1..1) to the direction parameter. It then rotates the transform by that
 * angle, capped to the per-frame turn rate, unless the animator is in or entering a state tagged
 * "turn". Finally it passes the steer direction to SetMoveSpeedDir.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Networking;

public class StateLocomotionBiped : StateLocomotion
{   
	bool        m_WaitForTurn = false;
    public StateLocomotionBiped( AIEntity _owner ) : base( _owner ) {}		

    protected override void SetRotationAndLean( Vector3 _steerDir, Vector3 _deltaToNextWaypoint, AnimatorStateInfo _info, float _remainingDistance)
    {       
		float		dist = _deltaToNextWaypoint.magnitude;		
		Vector3		startDir = transform.forward;
		Vector3		endDir = _steerDir;
		startDir.y = 0.0f;
		endDir.y = 0.0f;
		startDir.Normalize();
		endDir.Normalize();
        VelleZo.DrawLine( transform.position + Vector3.up * 1.0f, transform.position + Vector3.up * 1.0f + transform.forward * 3.0f, Color.magenta, DebugLineType.Locomotion );

		Vector3 cross = Vector3.Cross( startDir, endDir );
		float dot = Vector3.Dot( startDir, endDir );
		// Rounding on normalized vectors can push the dot a hair past ±1, where Acos would return
		// NaN.
		dot = Mathf.Clamp( dot, -1.0f, 1.0f );
		float direction = 0.0f;
		float angle = Mathf.Acos( dot );
		if (Mathf.Abs( angle ) > 0.01f)
		{
			if( cross.y < 0.0f )
			{
				angle = -angle;
			}
			// A 90° turn gives ±0.5 and a full reversal gives ±1; the sign comes from cross.y,
			// positive when the target lies to the right.
			direction = angle / Mathf.PI;
		}
		m_AIEntity.SetAnimValueFloat( AIEntity.m_APDirection, direction, false );
	    

	    // Degrees per second become radians per frame: 180°/s at 30 fps allows π/30 ≈ 0.105 rad
	    // per frame.
	    float           MaxTurnSpeed = m_AIEntity.m_MaxTurnPerSecond / 180.0f * Mathf.PI;
	    float           maxTurn = MaxTurnSpeed * Time.deltaTime;
	    float           closeToTargetFactor;

        const float distanceToTarget = 4.0f;

		// Within 4 units the cap is scaled by 1 + (4 - dist): at dist 3 the cap doubles, at dist 2 it
		// triples, letting the entity swing onto the waypoint instead of circling it.
		if( dist < distanceToTarget )
		{
			closeToTargetFactor = 1.0f + ( distanceToTarget - dist );
			maxTurn *= closeToTargetFactor;
		}
	    
		if( angle > maxTurn )
		{
            angle = maxTurn;
		}
		if( angle < -maxTurn )
		{
			angle = -maxTurn;
		}

		AnimatorStateInfo	animState = m_Animator.GetCurrentAnimatorStateInfo( 0 );
		AnimatorStateInfo	nextAnimState = m_Animator.GetNextAnimatorStateInfo( 0 );
		
		bool				turning = false;
		// The next state is checked too, so the turn is left to the animation while a transition
		// into a turn state is still blending.
		if( animState.IsTag("turn") || nextAnimState.IsTag( "turn" ) )
		{
			turning = true;
		}

        if( DEBUG_text.ms_CurrentPageIndex == (int)DebugPage.Locomotion )
        {
            SetDebugText( " angle " + angle + " dir " + direction + " turn " +turning, false );
        }

		if( turning )
		{

		}
		else
		{
            // The angle is kept in radians up to here and converted to degrees for AngleAxis;
            // post-multiplying rotates about the entity's own up axis.
            Quaternion rotChange = Quaternion.AngleAxis( angle*180.0f/Mathf.PI, Vector3.up);			
            transform.rotation = transform.rotation * rotChange;

			// Accumulates the degrees actually applied by this physical rotation, after the cap.
			m_PhysicalRotationCumlative += ( angle* 180.0f/Mathf.PI );

            if( DEBUG_text.ms_CurrentPageIndex == (int)DebugPage.Locomotion )
            {
                SetDebugText("Perform a physics Rotate Delta angle " + angle + " lean " + m_Lean, false);
            }
		}			
	
        SetMoveSpeedDir( _steerDir );
	}
}
