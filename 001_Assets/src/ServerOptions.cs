/// <summary>
/// Bits of a listed server's option flags.
/// </summary>
public enum ServerOptions
{
    HasFriendlyFire,
    HasDynamicTeams,
    HasEconomy,
    HasDebris,
    HasTabletop
}
