/// <summary>
/// Receives the values that ValueBroadcaster sends on the ids it listens to.
/// </summary>
public interface ValueListener
{
    void ReceiveValueBroadcast(float v, int id);
    void ReceiveValueBroadcast(int v, int id);
    void ReceiveValueBroadcast(string v, int id);
    void ReceiveValueBroadcast(bool v, int id);
}
