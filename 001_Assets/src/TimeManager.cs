using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scales game time through UnityEngine.Time.timeScale. Each party that wants time slowed, sped up
/// or paused (menus, loading screens, abilities, the debug speed, the host's scale on a client)
/// holds its own TimeScaler; the game runs at the product of all of them, unless a scaler with
/// OverrideAll is present, in which case the newest such scaler alone decides.
/// </summary>
public static class TimeManager
{
    public class TimeScaler
    {
        private float m_TimeScale;
        private bool m_OverrideAll;

        public TimeScaler(float _timeScale)
        {
            m_TimeScale = _timeScale;
        }

        public float TimeScale
        {
            get
            {
                return m_TimeScale;
            }
            set
            {
                m_TimeScale = value;
                Apply();
            }
        }

        public bool OverrideAll
        {
            get
            {
                return m_OverrideAll;
            }
            set
            {
                m_OverrideAll = value;
                Apply();
            }
        }

        public void Pause()
        {
            TimeScale = 0f;
        }

        /// <summary>
        /// Back to normal speed.
        /// </summary>
        public void Reset()
        {
            TimeScale = 1f;
        }
    }

    private static List<TimeScaler> ms_Scalers = new List<TimeScaler>();
    private static bool ms_HasOverrideGameTime;
    private static float ms_OverrideGameTimeOffset;

    public static TimeScaler AddTimeScaler(float _timeScale)
    {
        TimeScaler scaler = new TimeScaler(_timeScale);
        ms_Scalers.Add(scaler);
        Apply();
        return scaler;
    }

    public static void RemoveTimeScaler(TimeScaler _scaler)
    {
        ms_Scalers.Remove(_scaler);
        Apply();
    }

    private static void Apply()
    {
        float scale = 1f;
        for (int i = ms_Scalers.Count - 1; i >= 0; i--)
        {
            if (ms_Scalers[i].OverrideAll)
            {
                Time.timeScale = ms_Scalers[i].TimeScale;
                return;
            }
            scale *= ms_Scalers[i].TimeScale;
        }
        Time.timeScale = scale;
    }

    /// <summary>
    /// A client follows the host's game clock: remembers how far it is from the local one.
    /// </summary>
    public static void SetOverrideGameTime(float _gameTime)
    {
        ms_HasOverrideGameTime = true;
        ms_OverrideGameTimeOffset = _gameTime - Time.time;
    }

    /// <summary>
    /// The game clock: the local time, moved onto the host's clock while an override is set.
    /// </summary>
    public static float GameTime
    {
        get { return ms_HasOverrideGameTime ? Time.time + ms_OverrideGameTimeOffset : Time.time; }
    }

    public static void ResetOverrideGameTime()
    {
        ms_HasOverrideGameTime = false;
        ms_OverrideGameTimeOffset = 0f;
    }
}
