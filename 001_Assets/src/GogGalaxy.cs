using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stats and achievements sink that only logs. m_Valid is never set here, so the store paths do not
/// run.
/// </summary>
public class GogGalaxy :IStatsAndAchievements {

	// You have to set these when you create an application configuration with Galaxy Peer in the Galaxy Developer Portal
	private const string CLIENT_ID     = "YOUR_CLIENT_ID";
	private const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

	int[] m_Stats;
	string[] m_StatNames;
	Achievement_t[] m_Achievements;
	
	bool m_StoreStats = false;				// set true if we need user stat/achievement
	
	bool m_Valid = false;

	public List<LeaderboardData> m_Leaderboard;
	public List<LeaderboardData> m_LeaderboardGlobal;
	public List<LeaderboardData> m_LeaderboardFriends;
	public bool m_GotFriends = false;

	public GogGalaxy(string[] _stats, int[] _StatValues, Achievement_t[] _achievements)
	{
		m_Stats = _StatValues;

		m_StatNames = _stats;
		m_Achievements = _achievements;
	}
	
	/// <summary>
	/// Stores the stat.
	/// </summary>
	/// <param name="_str">Stat name.</param>
	/// <param name="_value">Value.</param>
	public void StoreStat(string _str, int _value)
	{
		Debug.Log("GOG: store stat "+_str+" value "+_value);
		if (m_Valid)
		{			
			m_StoreStats = true;
		}
	}
	
	/// <summary>
	/// Unlocks the achievemnet.
	/// </summary>
	/// <param name="_str">achievement name.</param>
	public void UnlockAchievemnet(string _str)
	{
		Debug.Log("GOG:  UnlockAchievemnet "+_str );
		if (m_Valid)
		{			
			m_StoreStats = true;
		}
	}
	
	/// <summary>
	/// Shuts down the stats and achievements implementation.
	/// </summary>
	public void ShutDown()
	{
		if ( !m_Valid)
			return;
	}


	/// <summary>
	/// Friends returns the personal list, and any other request type also falls back to it.
	/// </summary>
	public List<LeaderboardData> GetLeaderBoardData(LeaderboardRequestType type)
	{
		switch ( type )
		{
		case LeaderboardRequestType.Personal:
			return m_Leaderboard;
		case LeaderboardRequestType.Global:
			return m_LeaderboardGlobal;
		case LeaderboardRequestType.Friends:
			return m_Leaderboard;
		}

		return m_Leaderboard;
	}

	public void UpdateLeaderBoardProgressDeathsScore(float _value, float progress, int deaths)
	{
	}



	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
	}
	

}
