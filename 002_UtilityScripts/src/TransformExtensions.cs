using UnityEngine;

/// <summary>
/// Transform helpers.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// Turns the transform about the vertical axis to that yaw, keeping its pitch and roll.
    /// </summary>
    public static void SetEulerY(this Transform transform, float yaw)
    {
        Vector3 euler = transform.eulerAngles;
        euler.y = yaw;
        transform.eulerAngles = euler;
    }

    /// <summary>
    /// The hierarchy path of the transform, e.g. "World/Facility/Door".
    /// </summary>
    public static string GetPath(this Transform transform)
    {
        return transform.fullname();
    }
}
