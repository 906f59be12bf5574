/// <summary>
/// Called with the state that has just been popped off the stack (or null when the last state of
/// the stack went).
/// </summary>
public delegate void OnPoppedCallback(State _state);
