/// <summary>
/// Holds the command-line switch strings the game looks for. Each array field lists a plus-prefixed
/// and a minus-prefixed spelling of one switch, while each single-string field names one
/// minus-prefixed switch.
/// </summary>
public static class CommandLineOptions
{
    // Connect to host with matching port
    public static readonly string[] ConnectHostArgs = new[] { "+connect", "-connect" };

    // Use player name, must be less than 16 alphanumeric characters
    public static readonly string[] PlayerNameArgs = new[] { "+player_name", "-player_name" };

    // Quickly connect to a matchmaking game via command line
    public static readonly string[] ConnectLobbyArgs = new[] { "+connect_lobby", "-connect_lobby" };

    public static readonly string ConnectRelayServer = "-connectrs";

    public static readonly string EnableMultiplayer = "-enable_multiplayer";

    public static readonly string NetLogLevel = "-net_log_level";

    public static readonly string NetLogEnabled = "-net_log_enabled";

    public static readonly string NoSplash = "-no_splash";

    public static readonly string ForceVersion = "-dbg_force_version";
    
    public static readonly string ConnectTimeout = "-net_connect_timeout";

    public static readonly string DirectConnectTimeout = "-net_direct_connect_timeout";

    public static readonly string PunchThroughTimeout = "-net_punch_through_timeout";

    public static readonly string NoPunchThroughConnect = "-no_punch_through_connect";

    public static readonly string NoDirectConnect = "-no_direct_connect";

    public static readonly string DebugEnabled = "-debug";

    public static readonly string DisableSyncPos = "-no_sync_pos";
}
