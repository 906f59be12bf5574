/// <summary>
/// A state that reacts to nothing: HandleMessage returns false, OnResume and Update return true,
/// and the push, pop and replace hooks are empty.
/// </summary>
public class StateNetworkDummy : State
{
	#region types/enums
	#endregion

	#region members
	private string m_DebugName;
	#endregion

	#region properties
	#endregion

	#region structors
	/// <summary>
	/// Only the owner's transform reaches the base State, with false and 0f; nothing else of the
	/// owner is kept.
	/// </summary>
	public StateNetworkDummy(AIEntity _owner)
		: base(_owner.transform, false, 0f)
	{

	}
	#endregion

	#region delegates
	#endregion

	#region events
	#endregion

	#region MonoBehaviour messages
	#endregion

	#region public methods
	public override string ExtraDebugInfo()
	{
		return "StateNetworkDummy: " + m_DebugName;
	}
	#endregion
	#region semi-private methods
	public override bool HandleMessage(Message _msg)
	{
		return false;
	}
	public override void OnReplaced(State _state)
	{
	}
	public override void OnPush()
	{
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
		return true;
	}
	#endregion
	#region private methods
	#endregion

	#region event handling
	#endregion
}
