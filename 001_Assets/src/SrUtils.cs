using UnityEngine;

/// <summary>
/// Game helpers: the ground under a point, whether a point is on screen, and whether an entity is
/// still in the fight.
/// </summary>
public static class SrUtils
{
    private const float GroundRayHeight = 1000f;

    /// <summary>
    /// The ground just below the point (from a little above it), or the point when there is none.
    /// </summary>
    public static Vector3 GetGroundPoint(Vector3 point)
    {
        RaycastHit hit;
        if (Physics.Raycast(new Ray(point + Vector3.up, Vector3.down), out hit, 20f, AIWorld.m_GroundMask))
        {
            return hit.point;
        }
        return point;
    }

    /// <summary>
    /// Moves the point to the highest ground at its x and z; false when there is no ground.
    /// </summary>
    public static bool GetMaxGroundPoint(ref Vector3 point)
    {
        RaycastHit hit;
        Vector3 origin = new Vector3(point.x, GroundRayHeight, point.z);
        if (Physics.Raycast(new Ray(origin, Vector3.down), out hit, GroundRayHeight * 2f, AIWorld.m_GroundMask))
        {
            point = hit.point;
            return true;
        }
        return false;
    }

    public static bool CheckPointOnScreen(Vector3 worldPoint)
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return false;
        }
        Vector3 viewport = camera.WorldToViewportPoint(worldPoint);
        return viewport.z > 0f && viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
    }

    /// <summary>
    /// An entity that is still in the world and alive.
    /// </summary>
    public static bool IsLivingEntity(UID uid)
    {
        if (uid == null || uid.m_Despawned)
        {
            return false;
        }
        Health health = uid.GetComponent<Health>();
        return health == null || health.is_alive;
    }

    public static bool IsConciousAgent(AgentAI agentAi)
    {
        return agentAi != null && agentAi.m_Concious;
    }
}
