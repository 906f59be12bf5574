/// <summary>
/// Leaderboard scope: global, friends only, or the player's own entry.
/// </summary>
public enum LeaderboardRequestType
{
	Global,
	Friends,
	Personal
}
