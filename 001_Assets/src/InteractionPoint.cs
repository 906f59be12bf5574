using UnityEngine;

/// <summary>
/// Exact standing spots around an object (its child transforms, or the ones set here): whoever
/// walks to the object goes to the spot nearest to them instead of to the object's origin.
/// </summary>
public class InteractionPoint : MonoBehaviour
{
	[Tooltip("Standing spots (if none, the children of this object)")]
	public Transform[] m_Points;

	/// <summary>
	/// A spot counts as taken while a character's collider lies within this distance of it.
	/// </summary>
	private const float OccupiedRadius = 0.5f;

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
	/// The spot nearest to pos; this object's own transform when it has no spot, or when
	/// mustBeVacant and every spot is taken.
	/// </summary>
	public Transform GetClosestPoint(Vector3 pos, bool mustBeVacant = false)
	{
		Transform closest = transform;
		float closestSqrDist = float.MaxValue;
		for (int i = 0; i < m_Points.Length; i++)
		{
			if (m_Points[i] == null || (mustBeVacant && IsOccupied(m_Points[i])))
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

	private static bool IsOccupied(Transform point)
	{
		foreach (Collider collider in Physics.OverlapSphere(point.position, OccupiedRadius))
		{
			if (collider.GetComponentInParent<AIEntity>() != null)
			{
				return true;
			}
		}
		return false;
	}
}
