// Stand-in for NGUI (a UI library): only what the game's world-space buttons and trackers use.
using UnityEngine;

/// <summary>
/// Time that goes on whatever the time scale.
/// </summary>
public static class RealTime
{
    public static float time
    {
        get { return Time.realtimeSinceStartup; }
    }
}
