/// <summary>
/// A mouse button, numbered as the engine's input numbers them; NONE is no button.
/// </summary>
public enum MouseButton
{
	NONE = -1,
	LEFT = 0,
	RIGHT = 1
}
