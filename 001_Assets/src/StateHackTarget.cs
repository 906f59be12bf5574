/*
 * Moves the owner within reach of a Hackable and plays the PDA interaction until the target
 * reports that it is hacked. OnPush and OnChildComplete both go through PushGoto, which pushes a
 * running GoToPoint child while the owner is out of range and otherwise starts hacking. Starting
 * to hack raises base suspicion by 50, and DoPop reverses this through StopHacking. Update keeps
 * the state alive while moving, and while hacking only until IsHacked.
 */
using UnityEngine;
using UnityEngine.Networking;

[System.Obsolete]
public class StateHackTarget : State
{
    enum hackTargetState
    {
        movingToTarget,
        hacking,
		finished
    }

    Hackable m_Target;
    GoToPoint m_GotoState = null;

    private bool                m_IsHackingAFacility = false;

    private hackTargetState m_State = hackTargetState.movingToTarget;

    /// <summary>
    /// The server sends the target's net id (0 for null), the hacker level and the time multiplier.
    /// The last two are forwarded and not stored.
    /// </summary>
    public StateHackTarget(Transform _owner, Hackable _target, int _hackerLevel, float _hackTimeMultiplier = 1.0f) : base( _owner )
    {
        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateHackTarget(m_NID, _target == null ? 0 : _target.GetComponent<NetworkIdentity>().netId.Value, _hackerLevel, _hackTimeMultiplier);
            m_Networked = true;
        }

        Debug.LogWarning("TODO: Allow sprinting to target.");
        m_Layer = StateLayer.MOVEMENT;
		
		m_Target = _target; 
        m_State = hackTargetState.movingToTarget;
    }

    public override void OnReplaced( State _state )
    {
    }

    public override void OnPush()
    {
        if (!PushGoto(null))
        {
            StartHacking();
        }
    }

    protected override void  DoPop()
	{
        StopHacking();
    }

	public override void	OnChildComplete( State _state )
	{
		if( !PushGoto( _state ) )
        {
			StartHacking();
		}
    }

    void    StartHacking()
    {
        // Acts only from movingToTarget, so a second call cannot add suspicion twice; the +50 is
        // matched by -50 in StopHacking.
        if (m_State == hackTargetState.movingToTarget)
        {
            m_State = hackTargetState.hacking;

            m_IsHackingAFacility = m_Target.GetComponent<Facility>() != null;

            m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true, false);
            m_AIEntity.OffsetBaseSuspicion(50.0f);
        }
    }

    void	StopHacking()
    {
        if (m_State == hackTargetState.hacking)
        {
            m_State = hackTargetState.finished;

            m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false, false);
            m_AIEntity.OffsetBaseSuspicion(-50.0f);
        }
    }

	bool	PushGoto( State _state = null ){
		// Distance is rechecked on the first call or after a GoToPoint child ended out of range. A
		// finished child of any other type, or a goto that arrived in range, returns false, and
		// the caller starts hacking.
		if( _state == null || ( _state != null && _state.GetType() == typeof( GoToPoint ) && !( (GoToPoint)_state ).IsInRange() ) ){
			// Case 0: We're on the target
			Vector3 toTarget = m_Target.transform.position - m_Owner.position;
            // Reach is 2 units, or 5 for a car; for example an owner 3 units from a car pushes no
            // goto and hacks.
            float range = 2.0f;
            if (m_Target.GetComponent<CarAI>() != null)
                range = 5.0f;
			// A new goto is pushed only when outside the radius; an interaction point, if
			// present, gives the exact spot.
			if( toTarget.magnitude > range )
			{
				InteractionPoint	ip = m_Target.GetComponent<InteractionPoint>();
				Vector3	targetPoint = m_Target.transform.position;
				if( ip != null ){
					targetPoint = ip.GetClosestPoint( m_Owner.position ).position;
				}
				m_GotoState = new GoToPoint( m_Owner, m_AIEntity.m_Locomotion, targetPoint, 0.0f, MoveType.RUN, false, false );
				AddChild( m_GotoState );

				return true;
			}
		}
		
		return false;
	}

    public override bool Update()
    {
		switch( m_State )
		{
			case hackTargetState.movingToTarget:
				break;

			case hackTargetState.hacking:
                // Hacking ends the state once the target reports that it is hacked.
                return !m_Target.IsHacked();

			case hackTargetState.finished:
				return false;
		}

		return true;
    }

	public override bool CanPushState( State _state )
	{
		// I only want GoTo States if I'm moving towards the Facility.
		// But I'll allow to push other Hacks against the Facility. 
		if( m_IsHackingAFacility && _state != m_GotoState )
			return false;

		return true;
	}
}
