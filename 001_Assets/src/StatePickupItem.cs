/*
 * Drives an AI entity to a physics object and crouches over it briefly. On push it runs to the
 * target with a GoToPoint child until within 0.5 units, then faces the target, crouches and starts
 * a short timer that Update counts down. On the server the constructor also sends an RPC carrying
 * the target's network ID, or 0 when there is no target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StatePickupItem : State
{
	private Transform m_Target;

	private float m_Timer;

	public StatePickupItem(Transform _owner, Transform _target) : base(_owner, false, 0f)
	{
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStatePickupItem(m_NID, (uint)((!(_target == null)) ? ((int)_target.GetComponent<NetworkIdentity>().netId.Value) : 0));
			m_Networked = true;
		}
		m_Layer = StateLayer.MOVEMENT;
		m_Target = _target;
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
		GotoOrPickup();
		SetTaskImportance(1.2f);
	}

	protected override void DoPop()
	{
		m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, false, false);
	}

	public override bool OnResume(State _state)
	{
		SetTaskImportance(1.2f);
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		GotoOrPickup();
	}

	private void GotoOrPickup()
	{
		if ((bool)m_Target)
		{
			Vector3 vector = m_Owner.position;
			float magnitude = (vector - m_Target.transform.position).magnitude;
			// The same distance check runs again each time the GoToPoint child completes, so a
			// target that has moved gets a fresh run until the entity is close.
			if (magnitude > 0.5f)
			{
				AddChild(new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, m_Target.transform.position, 0f, MoveType.RUN, false, true), true);
			}
			else
			{
				m_AIEntity.SetForceFacePos(m_Target.position, false);
				m_AIEntity.SetAnimValue(AIEntity.m_APCrouch, true, false);
				m_Timer = 0.2f;
			}
		}
		else
		{
			Debug.LogWarning("No target for StatePickupItem");
		}
	}

	public override bool Update()
	{
		if (m_Target == null)
		{
			return false;
		}
		Rigidbody component = m_Target.GetComponent<Rigidbody>();
		// The state ends as soon as the target lacks a Rigidbody or that body has become
		// kinematic.
		if (component == null || component.isKinematic)
		{
			return false;
		}
		if (HasChildren())
		{
			return true;
		}
		m_Timer -= Time.deltaTime;
		// Starting from 0.2, the target is dropped after about 0.1 seconds, and the next Update
		// then ends the state through the null check above.
		if (m_Timer < 0.1f && m_Target != null)
		{
			m_Target = null;
		}
		if (m_Timer < 0f)
		{
			return false;
		}
		return true;
	}
}
