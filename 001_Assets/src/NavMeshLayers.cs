/// <summary>
/// The navigation mesh areas an agent may be allowed or barred from, as bits of the agent's area
/// mask (areas 0 to 2 are the engine's own).
/// </summary>
[System.Flags]
public enum NavMeshLayers
{
    ZipLine = 1 << 3,
    ZipLineElectrified = 1 << 4,
    WonkaDoorLocked = 1 << 5,
    WonkaDoorUnlocked = 1 << 6,
    JustAgents = 1 << 7,
    JustMech = 1 << 8,
    JustFlying = 1 << 9,
    JustFlyingAndMech = 1 << 10,
}
