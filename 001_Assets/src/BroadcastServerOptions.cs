/// <summary>
/// Five option identifiers numbered 0 to 4 as sequential indices, not bit masks.
/// </summary>
public enum BroadcastServerOptions
{
	IronmanMode = 0,
	UberDamage = 1,
	RealtimeWithPause = 2,
	RequiresPassword = 3,
	Modded = 4,
}
