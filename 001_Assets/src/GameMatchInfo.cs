/*
 * Pairs a discovered IGameMatch with its latest ping and the unscaled time that ping was taken.
 * PingUnknown is the value the server row shows as "---".
 */
using UnityEngine;

public class GameMatchInfo
{
    public static readonly int PingUnknown = int.MinValue;

    private readonly IGameMatch m_GameMatch;
    private int m_Ping;
    private float m_LastPingTime;

    public GameMatchInfo(IGameMatch gameMatch, int ping)
    {
        m_Ping = ping;
        m_GameMatch = gameMatch;
    }

    public GameMatchInfo(IGameMatch gameMatch)
    {
        m_GameMatch = gameMatch;
        // With float.MinValue as the last ping time, TimeSinceLastPing is very large, so this
        // match reads as never pinged.
        m_LastPingTime = float.MinValue;
    }

    public IGameMatch GameMatch
    {
        get { return m_GameMatch; }
    }

    public float TimeSinceLastPing
    {
        // This uses unscaled time, so the result is not affected by Time.timeScale.
        get { return Time.unscaledTime - LastPingTime; }
    }

    public float LastPingTime
    {
        get { return m_LastPingTime; }
    }

    public void SetLastPingTime(float lastPingTime)
    {
        m_LastPingTime = lastPingTime;
    }

    public void SetPing(int value)
    {
        m_Ping = value;
    }

    public int GetPing()
    {
        return m_Ping;
    }
}
