using UnityEngine;

/// <summary>
/// A place that patrolling AIs go and look at now and then: its desire to be investigated grows
/// with the time since someone last did, once m_UninvestigatedTime has passed.
/// </summary>
public class InvestigationPoint : MonoBehaviour, IPosition
{
    /// <summary>
    /// Seconds after an investigation before the point wants another one.
    /// </summary>
    public float m_UninvestigatedTime = 60f;
    /// <summary>
    /// The navigation graph node nearest the point, where paths to it end.
    /// </summary>
    [HideInInspector]
    public GraphNode m_NearestGN;

    private float m_LastTimeInvestigated;

    void Start()
    {
        InvestigationPointManager.Get().Add(this);
        m_NearestGN = GraphNode.FindNearestGraphNodeWithASecureID(TileMap.Get().GetTileID(transform.position), transform.position);
    }

    /// <summary>
    /// Seconds past the uninvestigated threshold; 0 until it has passed.
    /// </summary>
    public float UpdateAndGetInvestigateDesire()
    {
        return Mathf.Max(0f, Time.time - m_LastTimeInvestigated - m_UninvestigatedTime);
    }

    public void Investigated()
    {
        m_LastTimeInvestigated = Time.time;
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    public float SqrDistToPoint(ref Vector3 _point)
    {
        Vector3 delta = _point - GetPos();
        return delta.sqrMagnitude;
    }
}
