/// <summary>
/// Lets an object answer whether it should be despawned rather than teleported.
/// </summary>
public interface IDespawnInstadOfTeleport
{
	bool ShouldDespawnInsteadOfTeleport();
}
