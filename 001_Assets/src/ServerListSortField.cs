/// <summary>
/// Column the server list is sorted by; None (the default) leaves the listings in the order found.
/// </summary>
public enum ServerListSortField
{
    None = 0,
    ServerName = 1,
    Players = 2,
    Ping = 3
}
