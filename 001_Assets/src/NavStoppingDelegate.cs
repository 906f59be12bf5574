/// <summary>
/// Called by the locomotion when it begins to stop, with the state that set the destination.
/// </summary>
public delegate void NavStoppingDelegate(State _stateThatSetDest);
