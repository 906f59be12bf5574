/// <summary>
/// Lets an object be switched on or off with a single flag.
/// </summary>
public interface IOnOffState
{
	void ChangeOnOffState(bool _enabled);
}
