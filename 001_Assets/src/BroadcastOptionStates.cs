/// <summary>
/// Three states with explicit values 0, 1 and 2, kept as plain values rather than Flags.
/// </summary>
public enum BroadcastOptionStates
{
	On = 0,
	Off = 0x1,
	Ignore = 0x2,
}
