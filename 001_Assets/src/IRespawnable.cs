/// <summary>
/// Notified on respawn, with a flag saying whether it came from the network.
/// </summary>
public interface IRespawnable
{
	void Respawned(bool _fromNetwork);
}
