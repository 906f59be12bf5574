/*
 * Mirrors the firing of the AI entity being followed, like the drone follow state. Here the only
 * condition is that the leader's weapon has a target; there is no deployed or headshot check. The
 * state pushes with a very large task importance, draws its weapon and reloads on WEAPON_EMPTY.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateDroneTransitionInOut : State
{
	public StateDroneTransitionInOut(Transform _owner, AIEntity _follow) : base(_owner, false, 0f)
	{
		if (NetworkServer.active)
		{
			// Creation is announced to clients with the drone follow RPC and the leader's NID, or
			// 0 when there is no leader.
			this.m_AIEntity.CallRpcIDStateDroneFollow(this.m_NID, (!(_follow == null)) ? _follow.m_UID.GetNID() : 0U);
            this.m_Networked = true;
		}
		this.Log(" Create StateDowned state");
		this.m_Layer = StateLayer.MOVEMENT;
		this.m_Follow = _follow;
	}

	public override bool HandleMessage(Message _msg)
	{
		VelleZo.Log(this.m_Owner.name + "Handle message " + _msg.m_Type);
		EventMessageType type = _msg.m_Type;
		// All message types return true except WEAPON_EMPTY, which is counted as handled, reloads
		// and returns false.
		if (type == EventMessageType.ACTION_REVIVED)
		{
			return true;
		}
		if (_msg.m_Type != EventMessageType.WEAPON_EMPTY)
		{
			return true;
		}
		_msg.m_Handled++;
		this.m_AIEntity.Reload();
		return false;
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
		this.SetTaskImportance(100000f);
		this.m_AIEntity.GetWeaponOut(true);
	}

	protected override void DoPop()
	{
		Debug.LogError(" who popped StateDroneFollow");
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	public override string ExtraDebugInfo()
	{
		return " m_IsShooting " + this.m_IsShooting;
	}

	public override bool Update()
	{
		if (this.HasChildren())
		{
			return true;
		}
		// Firing starts once when the leader has a target and stops once when it loses it. The
		// start position is read only at that moment.
		if (this.m_Follow.GetWeapon() != null && this.m_Follow.GetWeapon().Has_target())
		{
			if (this.m_AIEntity.GetWeapon() != null && !this.m_IsShooting)
			{
				this.m_AIEntity.GetWeapon().Start_shooting(this.m_Follow.GetWeapon().Get_target_pos(), 0);
				this.m_IsShooting = true;
			}
		}
		else if (this.m_AIEntity.GetWeapon() != null && this.m_IsShooting)
		{
			this.m_AIEntity.GetWeapon().StopShooting();
			this.m_IsShooting = false;
		}
		return true;
	}

	private AIEntity m_Follow;

	public bool m_IsShooting;
}
