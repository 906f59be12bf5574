using UnityEngine;

/// <summary>
/// Exact standing spots around an object (its child transforms, or the ones set here): whoever
/// walks to the object goes to the spot nearest to them instead of to the object's origin.
/// </summary>
public class InteractionPoint : MonoBehaviour
{
	[Tooltip("Standing spots (if none, the children of this object)")]
	public Transform[] m_Points;

	private void Awake()
	{
		if (m_Points == null || m_Points.Length == 0)
		{
			m_Points = new Transform[transform.childCount];
			for (int i = 0; i < m_Points.Length; i++)
			{
				m_Points[i] = transform.GetChild(i);
			}
		}
	}

	/// <summary>
	/// The spot nearest to pos; this object's own transform when it has no spot. Every caller
	/// takes occupied spots too (mustBeVacant is never set).
	/// </summary>
	public Transform GetClosestPoint(Vector3 pos, bool mustBeVacant = false)
	{
		Transform closest = transform;
		float closestSqrDist = float.MaxValue;
		for (int i = 0; i < m_Points.Length; i++)
		{
			if (m_Points[i] == null)
			{
				continue;
			}
			float sqrDist = (m_Points[i].position - pos).sqrMagnitude;
			if (sqrDist < closestSqrDist)
			{
				closestSqrDist = sqrDist;
				closest = m_Points[i];
			}
		}
		return closest;
	}
}
