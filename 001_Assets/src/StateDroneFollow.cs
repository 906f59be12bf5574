/*
 * Makes a drone fire at whatever the AI entity it follows is aiming at. Shooting starts when four
 * conditions hold: the leader's weapon has a target, the leader is not performing a headshot, the
 * owner is deployed, and no child is running. When the leader-side conditions lapse, firing stops.
 * m_IsShooting makes each start and stop happen once, and WEAPON_EMPTY makes the drone reload.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateDroneFollow : State
{
	public StateDroneFollow(Transform _owner, AIEntity _follow) : base(_owner, false, 0f)
	{
		if (NetworkServer.active)
		{
			// The leader is sent to clients as its NID, or as 0 when none is given.
			this.m_AIEntity.CallRpcIDStateDroneFollow(this.m_NID, (!(_follow == null)) ? _follow.m_UID.GetNID() : 0U);
            this.m_Networked = true;
        }
		this.Log(" Create StateDowned state");
		this.m_Layer = StateLayer.MOVEMENT;
		this.m_Follow = _follow;
	}

    public override void RecreateState()
    {
        if (NetworkServer.active && this.m_Networked)
        {
            this.m_AIEntity.CallRpcIDStateDroneFollow(this.m_NID, (!(this.m_Follow == null)) ? this.m_Follow.m_UID.GetNID() : 0U);
            this.m_Networked = true;
        }
    }


	public override bool HandleMessage(Message _msg)
	{
		VelleZo.Log(this.m_Owner.name + "Handle message " + _msg.m_Type);
		EventMessageType type = _msg.m_Type;
		// ACTION_REVIVED and every type except WEAPON_EMPTY return true. WEAPON_EMPTY is counted
		// as handled, triggers a reload and returns false.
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
		Debug.LogError(this.m_AIEntity.name + " simple flying drone DroneFRollow replaced " + _state);
	}

	public override void OnPush()
	{
		// This sets a very large task importance and draws the weapon as soon as the state is
		// pushed.
		this.SetTaskImportance(100000f);
		this.m_AIEntity.GetWeaponOut(true);
	}

	protected override void DoPop()
	{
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
		// While a child state runs, shooting is neither started nor stopped.
		if (this.HasChildren())
		{
			return true;
		}
		if (this.m_Follow.GetWeapon() != null && !this.m_Follow.IsPerformingHeadShot() 
            && this.m_Follow.GetWeapon().Has_target() 
            && (this.m_AIEntity as FlyingSimpleDroneAI).IsDeployed)
		{
			if (this.m_AIEntity.GetWeapon() != null && !this.m_IsShooting)
			{
				// The target position is read once when firing starts and is not refreshed while
				// m_IsShooting stays true.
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
