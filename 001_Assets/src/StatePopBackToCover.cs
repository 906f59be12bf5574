/*
 * Returns an AI entity from a stepped-out pose back into cover. On push it drops the squad's
 * shooting action, clears the step-out animation and lowers the capsule for half-height cover. The
 * state stops when the animation-finished message arrives or after a 2.5-second fallback in
 * Update, and on the server the constructor first sends an RPC with the cover ID, or 0 without
 * cover.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StatePopBackToCover : State
{
	private float m_Timer;

	public StatePopBackToCover(AIEntity _owner) : base(_owner.transform, false, 0f)
	{
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStatePopBackToCover(m_NID, (m_AIEntity.m_CoverNode == null) ? 0 : m_AIEntity.m_CoverNode.m_CoverID);
			m_Networked = true;
		}
		m_Timer = 0f;
	}

	private void TransitionToInCover()
	{
		ForceStop(false);
	}

	public override bool HandleMessage(Message _msg)
	{
		Log(m_Owner.name + "Handle message " + _msg.m_Type);
		if (_msg.m_Type == EventMessageType.ANIM_FINISHED)
		{
			if (m_AIEntity.m_CoverNode != null)
			{
				// Faces along the cover's horizontal perpendicular, reversed for right-side cover,
				// before stopping.
				Vector3 forceDir = Vector3.Cross(m_AIEntity.m_CoverNode.transform.forward, Vector3.up);
				if (!m_AIEntity.m_CoverNode.IsLeftCover())
				{
					forceDir = -forceDir;
				}
				m_AIEntity.SetForceFaceDir(forceDir, 1116f, false);
				TransitionToInCover();
			}
			return true;
		}
		return false;
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
		SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
		m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);
		m_AIEntity.SetRootMotion(true, false);
		if (m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			m_AIEntity.SetPhysicsCapsuleHeight(1f);
		}
	}

	protected override void DoPop()
	{
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	public override bool Update()
	{
		m_Timer += Time.deltaTime;
		if (m_Timer > 2.5f)
		{
			TransitionToInCover();
			m_Timer = 0f;
			return false;
		}
		return true;
	}
}
