/*
 * Draws animated ground circles on the map layer around tracked transforms, through a singleton
 * reached with Get. AddPing ignores null and already tracked targets, and each add or removal
 * passes the target to the PingAdded or PingRemoved callback. Each frame, Update resizes and
 * retimes every circle by how far it is from the input control's closest point. One custom ping at
 * any position is backed by a temporary GameObject, which each CreateCustomPing replaces and Clear
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapPing : MonoBehaviour
{
	public UIGroundCircle m_GroundCircle;

	public Material m_PingMat;

	protected GameObject m_CustomPing;

	/// <summary>
	/// Segment count for each circle; circles start at m_MaxRadius and UpdatePing then keeps them
	/// between m_MinRadius and m_MaxRadius.
	/// </summary>
	public int m_Points = 32;

	public float m_MinRadius = 25f;

	public float m_MaxRadius = 100f;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy through the singleton helpers.
	/// </summary>
	private static MapPing _ptr;

	private List<UIGroundCircle> m_Pings = new List<UIGroundCircle>();

	protected Action<Transform> m_PingAdded;

	protected Action<Transform> m_PingRemoved;

	public static MapPing Get()
	{
		return _ptr;
	}

	public Action<Transform> PingAdded
	{
		get
		{
			return m_PingAdded;
		}
		set
		{
			m_PingAdded = value;
		}
	}

	public Action<Transform> PingRemoved
	{
		get
		{
			return m_PingRemoved;
		}
		set
		{
			m_PingRemoved = value;
		}
	}

	public List<UIGroundCircle> Pings
	{
		get
		{
			return m_Pings;
		}
	}

	public GameObject CustomPing
	{
		get
		{
			return m_CustomPing;
		}
	}

	private void Awake()
	{
		this.AssignSingletonRef(ref _ptr);
	}

	public void AddPings(List<Transform> t)
	{
		for (int i = 0; i < t.Count; i++)
		{
			AddPing(t[i]);
		}
	}

	public void AddPing(Transform t)
	{
		if (!(t == null) && !HasPing(t))
		{
			m_Pings.Add(CreatePing(t));
			if (PingAdded != null)
			{
				PingAdded(t);
			}
		}
	}

	public void RemovePings(List<Transform> t)
	{
		for (int i = 0; i < t.Count; i++)
		{
			RemovePing(t[i]);
		}
	}

	/// <summary>
	/// Removes every ping whose target is t and steps i back after each RemoveAt; the callback runs
	/// before the circle is destroyed.
	/// </summary>
	public void RemovePing(Transform t)
	{
		if (!(t == null))
		{
			for (int i = 0; i < m_Pings.Count; i++)
			{
				if (m_Pings[i].GetTarget() == t)
				{
					if (PingRemoved != null)
					{
						PingRemoved(m_Pings[i].GetTarget());
					}
					if (m_Pings[i] != null && m_Pings[i].gameObject != null)
					{
						Manager.Destroy(m_Pings[i].gameObject);
					}
					m_Pings.RemoveAt(i);
					i--;
				}
			}
		}
	}

	public bool HasPings(List<Transform> transforms)
	{
		return transforms.Any(HasPing);
	}

	private bool HasPing(Transform t)
	{
		for (int i = 0; i < m_Pings.Count; i++)
		{
			if (m_Pings[i].GetTarget() == t)
			{
				return true;
			}
		}
		return false;
	}

	private UIGroundCircle CreatePing(Transform t)
	{
		UIGroundCircle uIGroundCircle = m_GroundCircle.Create(m_Points, m_MaxRadius, m_GroundCircle.m_Height, t);
		// This starting time is overwritten each frame by UpdatePing.
		uIGroundCircle.SetTime(3f);
		uIGroundCircle.SetLooping(true);
		uIGroundCircle.gameObject.layer = LayerMaskSafe.NameToLayer(DMMap.DmMapLayerName);
		return uIGroundCircle;
	}

	public void Clear()
	{
		RemoveCustomPing();
		// Always takes index 0 until the list is empty, calling PingRemoved for each target.
		int i = 0;
		while (i < m_Pings.Count)
		{
			if (PingRemoved != null)
			{
				PingRemoved(m_Pings[i].GetTarget());
			}
			Manager.Destroy(m_Pings[i].gameObject);
			m_Pings.RemoveAt(i);
		}
		m_Pings.Clear();
	}

	private void Update()
	{
		for (int i = 0; i < m_Pings.Count; i++)
		{
			UpdatePing(m_Pings[i]);
		}
	}

	private void OnDestroy()
	{
		this.ReleaseSingletonRef(ref _ptr);
		// Skips the cleanup while the application is quitting.
		if (!Manager.ApplicationQuitting)
		{
			Clear();
		}
	}

	private void RemoveCustomPing()
	{
		if (CustomPing != null)
		{
			Manager.Destroy(CustomPing);
			RemovePing(CustomPing.transform);
		}
	}

	/// <summary>
	/// Uses d, the horizontal distance to the closest input position: the radius is d +
	/// m_MinRadius, capped at m_MaxRadius, and the time is 0.5 + 4 × clamp01(d/100). With the
	/// defaults, d = 50 gives radius 75 and time 2.5, and any d of 100 or more gives time 4.5.
	/// </summary>
	private void UpdatePing(UIGroundCircle ping)
	{
		Vector3 closestPos = Manager.GetInputControl().GetClosestPos(ping.transform.position);
		closestPos -= ping.transform.position;
		closestPos.y = 0f;
		float num = closestPos.magnitude;
		ping.SetRadius(Math.Min(num + m_MinRadius, m_MaxRadius));
		ping.SetTime(Mathf.Clamp01(num / 100f) * 4f + 0.5f);
	}

	public void CreateCustomPing(Vector3 pos)
	{
		// Only one custom ping exists: the old one loses its ping and is destroyed before the new
		// object is made.
		if (CustomPing != null)
		{
			RemovePing(CustomPing.transform);
			Manager.Destroy(CustomPing);
		}
		m_CustomPing = new GameObject("CustomPing");
		CustomPing.transform.position = pos;
		AddPing(CustomPing.transform);
	}
}
