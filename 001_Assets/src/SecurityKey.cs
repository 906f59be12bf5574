/// <summary>
/// Security passes that open doors. AnyKey (0) needs no pass, AlwaysLocked is never handed out,
/// and COUNT is the number of keys the progression keeps.
/// </summary>
public enum SecurityKey
{
	AnyKey,
	Checkpoint_to_IND,
	Checkpoint_to_GRID,
	Checkpoint_to_CBD,
	AlwaysLocked,
	COUNT
}
