using System.Collections.Generic;

/// <summary>
/// The game's achievements over the platform's stats and achievements service: each achievement is
/// unlocked once, and the leaderboards are read from the service.
/// </summary>
public class Achievements
{
    protected readonly IStatsAndAchievements m_StatsAndAchievements;
    protected readonly HashSet<Achievement> m_Unlocked = new HashSet<Achievement>();

    public Achievements(IStatsAndAchievements statsAndAchievements)
    {
        m_StatsAndAchievements = statsAndAchievements;
    }

    public void UnlockAchievement(Achievement achievement)
    {
        if (m_Unlocked.Add(achievement))
        {
            m_StatsAndAchievements.UnlockAchievemnet(achievement.ToString());
        }
    }

    /// <summary>
    /// The rows of that leaderboard, empty when the service has none.
    /// </summary>
    public List<LeaderboardData> GetLeaderboardDataForUI(LeaderboardRequestType type)
    {
        List<LeaderboardData> data = m_StatsAndAchievements.GetLeaderBoardData(type);
        return data ?? new List<LeaderboardData>();
    }

    public string GetDebug()
    {
        return " Achievements unlocked: " + m_Unlocked.Count;
    }
}
