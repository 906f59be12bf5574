/// <summary>
/// Owner of world-space buttons: handles their presses.
/// </summary>
public interface UIOwner
{
    void OnPressHandler(UIEventListener btn);
}
