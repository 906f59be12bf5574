/*
 * Plain data for one leaderboard row: rank, player name, score, death count and progress.
 */
using UnityEngine;

public class LeaderboardData  {
	public int m_Rank;
	public string m_Name;
	public int m_Score;
	public int m_Deaths;
	public float m_Progress;
	public LeaderboardData(int rank, string name, int score, int deaths, float progress) {
		m_Rank = rank;
		m_Name = name;
		m_Score = score;
		m_Deaths = deaths;
		m_Progress = progress;
	}

}
