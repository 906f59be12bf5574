/*
 * Makes an AI go to a downed target and shoot it once with a hit forced. On the server it switches
 * to weapon slot 0 and restores the previous weapon on pop; aim IK range checks are off for the
 * state's lifetime. PushGoto is the decision point. It is called on push and after each child
 * completes: it moves at most once, then shoots, then clears aim. Update ends the state if the
 * target recovers, or 0.3 seconds after the target dies once no child is running.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateTerminateDownedTarget : State
{
    float m_Timer = 0.3f;

    Health m_Target;
    Weapon m_Weapon;
    bool m_Sprint;
    GoToPoint m_Goto;
    int m_Retry;
    int m_WeaponWas;

    public StateTerminateDownedTarget( Transform _owner, Health healthTarget, bool _sprint) : base(_owner, false, 0.0f)
    {
        if (NetworkServer.active)
        {
            // A null target is sent as network ID 0.
            m_AIEntity.CallRpcIDStateTerminateDownedTarget(m_NID, healthTarget == null ? 0 : healthTarget.m_AIEntity.m_UID.GetNID(), _sprint);
            m_Networked = true;
        }
        m_Layer = StateLayer.MOVEMENT;

        m_Target = healthTarget;
        m_Weapon = m_AIEntity.GetWeapon();
        m_Sprint = _sprint;
    }

    void ChangeTarget(Transform _target)
    {
        Health h = _target.GetComponent<Health>();
        if (h != null && h != m_Target)
        {
            m_Target = h;
            if (m_Goto != null)
            {
                m_Goto.UpdateDestination( _target.transform.position);
            }
        }
    }

	public override bool HandleMessage(Message _msg)
	{
		return false;
	}

	public override void OnReplaced(State _state) { }

	public override void OnPush()
	{
        PushGoto();

        SetTaskImportance(1.2f);
        if (NetworkServer.active)
        {
            // The weapon that was out before is kept, so DoPop can bring it back.
            m_WeaponWas = m_AIEntity.GetSpecificWeaponOut(0);
        }

        GunAimIK aimIK = m_AIEntity.m_Wardrobe.GetAimIK();
        aimIK.m_RangeCheck = false;
    }

    protected override void DoPop()
    {
        m_AIEntity.ResetPhysicsCapsule();
        m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false);
        m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false);

        if (m_Weapon != null)
        {
            if (NetworkServer.active)
            {
                m_AIEntity.GetSpecificWeaponOut(m_WeaponWas);
            }
        }

        GunAimIK aimIK = m_AIEntity.m_Wardrobe.GetAimIK();
        aimIK.m_RangeCheck = true;
    }

	public override bool OnResume(State _state)
	{
        SetTaskImportance(1.2f);
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		if (_state == m_Goto)
		{
			m_Goto = null;
		}
		PushGoto( _state);
	}

    bool PushGoto(State _state = null)
    {
        // Example trace: OnPush calls this with null, m_Retry becomes 1 and a move to within 3
        // units starts. If that move ends out of range, m_Retry becomes 2, no second move is made
        // and the code falls through to shooting. A move that ends in range goes straight to
        // shooting.
        if (_state == null || (_state != null && _state.GetType() == typeof(GoToPoint) && ((GoToPoint)_state).IsInRange() == false))
        {
            m_Retry++;

            if (m_Retry < 2)
            {
                AddChild(m_Goto = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_Target.transform.position, 3.0f, m_Sprint ? MoveType.SPRINT : MoveType.RUN, false, false), true);
                return true;
            }
        }

        // Once the shot completes, aim is cleared and nothing new is added.
        if (_state is Shoot)
        {
            m_AIEntity.ClearAim();
            return false;
        }

        m_AIEntity.m_Weapons.ForceNextShotHit( 0);
		Shoot s = new Shoot( m_AIEntity.transform, m_Target.transform, m_AIEntity.GetWeapon(), false, 0, 0, 1, true);
		s.m_CheckDead = false;
        AddChild(s, true);

        return false;
    }

    public override bool Update()
    {
        // m_Target must be set. A target that is conscious and alive again ends the state.
        if (m_Target.is_concious && m_Target.is_alive)
            return false;

        if (HasChildren())
            return true;

        if (m_Target.is_alive == false)
	    {
            m_Timer -= Time.deltaTime;
            if (m_Timer < 0.0f)
                return false;
        }

        return true;
    }
}
