/*
 * Keeps a downed AI entity on the ground until a revive message arrives. The constructor turns
 * locomotion off, and two Update calls later the state enables root motion, plays the downed
 * animation and refreshes the Health callbacks. ACTION_REVIVED sets m_Revived and ends the state.
 * DoPop then plays the revive animation and gives back locomotion and input. m_Revived also
 * travels through ExtraExitInfo, and on a server the state is mirrored by RPC: -1 on creation, the
 * current revive amount on recreation.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateDowned : State
{
	public StateDowned(Transform _owner) : base(_owner, false, 0f)
	{
		if (NetworkServer.active)
		{
			this.m_AIEntity.CallRpcIDStateDowned(this.m_NID, -1f);
            this.m_Networked = true;
		}
		this.Log(" Create StateDowned state");
		this.m_Layer = StateLayer.MOVEMENT;
		// With a delay of 2, the first Update lowers it to 1 and the second lowers it to 0, which
		// applies the downed setup. Later calls do nothing.
		this.m_Delay = 2;
		this.m_AIEntity.m_Locomotion.SetEnabled(false);
	}

    public override void RecreateState()
    {
        if (NetworkServer.active)
        {
            Health component = this.m_AIEntity.GetComponent<Health>();
            Debug.LogError(this.m_Owner + " recreate StateDowned " + component.ReviveAmount);
            this.m_AIEntity.CallRpcIDStateDowned(this.m_NID, component.ReviveAmount);
            this.m_Networked = true;
        }
    }

	public override bool HandleMessage(Message _msg)
	{
		VelleZo.Log(this.m_Owner.name + "Handle message " + _msg.m_Type);
		EventMessageType type = _msg.m_Type;
		// Every message other than ACTION_REVIVED returns false.
		if (type != EventMessageType.ACTION_REVIVED)
		{
			return false;
		}
		UnityEngine.Debug.Log(this.m_Owner.name + "Downed: ACTION_REVIVED Handle message " + _msg.m_Type);
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log("StateDowned::HandleMessage::ACTION_REVIVED");
		}
		this.m_Revived = true;
		this.ForceStop(false);
		return true;
	}

	public override ExtraExitInfo GetExitInfo()
	{
		ExtraExitInfo result = default(ExtraExitInfo);
		// The revived flag is packed into m_ExtraBool; UseExitInfo reads it back into another
		// StateDowned.
		result.m_ExtraBool = this.m_Revived;
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(this.GetName() + " StateDowned  m_Revived" + this.m_Revived);
		}
		return result;
	}

	public override void UseExitInfo(ExtraExitInfo _exitInfo)
	{
		this.m_Revived = _exitInfo.m_ExtraBool;
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(this.GetName() + "UseExitInfo StateDowned  m_Revived" + this.m_Revived);
		}
	}

    public override void OnReplaced(State _state)
    {
        
    }

	public override void OnPush()
	{
	}

	protected override void DoPop()
	{
		// If the entity was not revived, locomotion stays disabled and the downed animation value
		// is left as it is.
		if (this.m_Revived)
		{
			UnityEngine.Debug.Log(this.m_Owner.name + "Downed:DoPop  m_APisDowned false");
			this.m_AIEntity.SetAnimValue(AIEntity.m_APisDowned, false, false);
			this.m_AIEntity.SetAnimTrigger(AIEntity.m_APRevive, false);
			this.m_AIEntity.m_Locomotion.SetEnabled(true);
			this.m_AIEntity.m_IgnoreInput = false;
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log("StateDowned DoPop:Clear ignoreinput");
			}
		}
		else if (DebugOptions.ms_DebugEnabled)
		{
			this.Log("StateDowned Did Not Revive");
		}
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	public override bool Update()
	{
		if (this.m_Delay > 0)
		{
			this.m_Delay--;
			if (this.m_Delay == 0)
			{
				this.m_AIEntity.SetRootMotion(true, false);
				this.m_AIEntity.SetAnimTrigger(AIEntity.m_APDowned, false);
				this.m_AIEntity.SetAnimValue(AIEntity.m_APisDowned, true, false);
				Health component = this.m_AIEntity.GetComponent<Health>();
				component.UpdateCallbackStatus();
			}
		}
		return true;
	}

	private int m_Delay;

	private bool m_Revived;
}
