/*
 * Skeleton state with empty hooks. Update returns false, so the state ends on its first update,
 * and HandleMessage reports every message as handled.
 */
using UnityEngine;

public class StateTemplate : State
{
	public StateTemplate(Transform _owner) : base(_owner, true, 0.0f)
	{}

	public override void OnForceStop()
    {}

	public override void OnReplaced(State _state)
	{}

	public override void OnPush()
	{}

	protected override void DoPop()
	{
	}

	public override void OnChildComplete(State _state)
	{}

	void CheckNext()
	{}

	void StartInteraction()
	{}

	public override string ExtraDebugInfo() { return string.Empty;}

	public override bool Update()
	{
		return false;
	}

	public void OnPoppedCallback(State _state)
	{}

	public override bool HandleMessage(Message _msg)
	{
		return true;
	}
}
