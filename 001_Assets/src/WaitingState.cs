/// <summary>
/// A car's place in a junction queue: NONE when not queued, WAIT while held, GO once let through.
/// Sent over the network as its number.
/// </summary>
public enum WaitingState
{
    NONE = 0,
    WAIT = 1,
    GO = 2,
}
