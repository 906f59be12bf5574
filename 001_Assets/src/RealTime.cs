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
