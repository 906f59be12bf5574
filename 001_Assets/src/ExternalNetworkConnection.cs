using UnityEngine.Networking;

/// <summary>
/// A connection that runs over a transport outside the engine's own; it is closed through that
/// transport.
/// </summary>
public class ExternalNetworkConnection : NetworkConnection
{
    public virtual void DisconnectExternal()
    {
        Disconnect();
    }
}
