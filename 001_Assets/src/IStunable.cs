/// <summary>
/// Receives a stun of the given amount.
/// </summary>
public interface IStunable
{
	void Stunned(float stunnAmount);
}
