using UnityEngine;

/// <summary>
/// The death of a character, on the MOVEMENT layer. Stuns, knock-backs and attacks let only this
/// (and a knock-back) through, and once it is on the stack no deferred state follows it. It stays
/// until the stack is cleared.
/// </summary>
public class Die : State
{
	public Die(Transform _owner) : base(_owner, false, 0f)
	{
		m_Layer = StateLayer.MOVEMENT;
		m_AIEntity.m_Locomotion.SetEnabled(false);
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
		m_AIEntity.SetAnimValue(AIEntity.m_APDead, true);
	}

	protected override void DoPop()
	{
	}

	public override bool Update()
	{
		return true;
	}
}
