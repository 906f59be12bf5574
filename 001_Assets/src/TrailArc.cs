/*
 * Draws a trail behind a target with the LineRenderer. A point is recorded whenever the target
 * moves more than 0.2 units from the last point, and each point expires 0.5 s after it was added.
 * The final vertex follows the target live. Once the target is gone and every point has expired,
 * the object destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class TrailArc : MonoBehaviour
{
	private LineRenderer m_LR;

	private float m_MinDist = 0.2f;

	private List<Vector3> m_Points = new List<Vector3>();

	private List<float> m_PointTimes = new List<float>();

	private float m_Time = 0.5f;

	private float m_Timer;

	private Transform m_Target;

	public void SetTarget(Transform t)
	{
		m_Target = t;
	}

	private void Awake()
	{
		m_LR = base.GetComponent<LineRenderer>();
		m_Timer = m_Time;
	}

	private void Start()
	{
		if (m_Target == null)
		{
			m_Target = base.transform;
		}
	}

	private void AddPoint()
	{
		m_Points.Add(m_Target.position);
		// The expiry time uses the same clock as m_Timer, which starts at m_Time rather than 0.
		m_PointTimes.Add(m_Timer + m_Time);
	}

	private void RemovePoint()
	{
		if (m_Points.Count > 0)
		{
			m_Points.RemoveAt(0);
			m_PointTimes.RemoveAt(0);
		}
	}

	private void Update()
	{
		m_Timer += Time.deltaTime;
		bool flag = false;
		if (m_Target != null)
		{
			if (m_Points.Count == 0)
			{
				AddPoint();
				flag = true;
			}
			float magnitude = (m_Points[m_Points.Count - 1] - m_Target.position).magnitude;
			if (magnitude > m_MinDist)
			{
				AddPoint();
				flag = true;
			}
		}
		// At most one point expires per frame, always the oldest first.
		if (m_PointTimes.Count > 0 && m_Timer >= m_PointTimes[0])
		{
			RemovePoint();
			flag = true;
		}
		if (flag)
		{
			// One extra vertex is reserved for the live target position. Stored points are only
			// rewritten on frames where the list changed.
			m_LR.SetVertexCount(m_Points.Count + 1);
			for (int i = 0; i < m_Points.Count; i++)
			{
				m_LR.SetPosition(i, m_Points[i]);
			}
		}
		if (m_Target != null)
		{
			m_LR.SetPosition(m_Points.Count, m_Target.position);
		}
		if (m_Target == null && m_Points.Count == 0)
		{
			Manager.Destroy(base.gameObject);
		}
	}
}
