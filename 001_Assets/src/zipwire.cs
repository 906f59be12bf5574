using UnityEngine;

/// <summary>
/// A zip line from m_Top down to m_Bottom along the MegaWire m_Wire. Riders speed up by
/// m_Acceleration to m_MaxSpeed; one that cannot use zip lines may fall off, landing at the height
/// of m_FallOffDestination below the point of the wire nearest it, and is hurt by the fall.
/// </summary>
public class zipwire : MonoBehaviour
{
    public Transform m_Top;
    public Transform m_Bottom;
    public Transform m_FallOffDestination;
    public MegaWire m_Wire;
    public float m_Acceleration = 5f;
    public float m_MaxSpeed = 15f;
    /// <summary>
    /// Chance (0 to 1) that a rider who cannot use zip lines falls off.
    /// </summary>
    public float m_FallOffProbability = 0.5f;
    /// <summary>
    /// Damage of a fall, before the rider's multiplier for its speed.
    /// </summary>
    public float m_FallDamage = 50f;

    public float GetBaseFallOffProbability(AIEntity _rider)
    {
        return m_FallOffProbability;
    }

    public float GetDamageAmount(AIEntity _rider)
    {
        return m_FallDamage;
    }

    /// <summary>
    /// Where along the wire (0 at the top, 1 at the bottom) a fall lands: the point of the wire
    /// nearest the fall-off destination on the ground plane.
    /// </summary>
    public float CalcFallAlong()
    {
        if (m_FallOffDestination == null)
        {
            return 1f;
        }
        Vector3 wire = m_Bottom.position - m_Top.position;
        Vector3 toDest = m_FallOffDestination.position - m_Top.position;
        wire.y = 0f;
        toDest.y = 0f;
        float len2 = wire.sqrMagnitude;
        if (len2 <= 0f)
        {
            return 0f;
        }
        return Mathf.Clamp01(Vector3.Dot(toDest, wire) / len2);
    }
}
