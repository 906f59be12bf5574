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
    /// The first T on the transform or one above it; with includeInactive false, inactive objects
    /// are passed over.
    /// </summary>
    public static T GetComponentInParent<T>(Transform transform, bool includeInactive) where T : class
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                T component = t.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The hierarchy path of the transform, e.g. "World/Facility/Door".
    /// </summary>
    public static string GetPath(this Transform transform)
    {
        return transform.fullname();
    }
}
