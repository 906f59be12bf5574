/*
 * Nodes of a patrol graph. Each waypoint holds an array of neighbouring waypoints, and
 * Get_random_connection picks the next one while trying to avoid going back. Connect and
 * Disconnect rebuild the array so it holds no duplicates and no self-link. When a waypoint is
 * selected in the editor, its links are made mutual and drawn as gizmos.
 */
using System;
using UnityEngine;

public class Waypoint : MonoBehaviour
{
	public float m_radius = 1f;
	public Waypoint[] m_connections = new Waypoint[0];

	public static bool __draw_all_connections;

	/// <summary>
	/// The array must be non-empty, because Range(0, 0) returns 0 and indexing would fail. If the
	/// pick equals prev_wp, it moves one step down, or up from 0. Example: with [A,B,C] and prev A,
	/// a pick of 0 becomes 1 (B). With a single entry equal to prev_wp, prev_wp is returned.
	/// </summary>
	[ExecuteInEditMode]
	public Waypoint Get_random_connection(Waypoint prev_wp)
	{
		int num = UnityEngine.Random.Range(0, this.m_connections.Length);
		if (this.m_connections[num] == prev_wp)
		{
			if (num > 0)
			{
				num--;
			}
			else if (this.m_connections.Length > 1)
			{
				num++;
			}
		}
		return this.m_connections[num];
	}

	public void Connect(Waypoint wp)
	{
		if (wp != this && this.Find_connection(wp) == -1)
		{
			Waypoint[] array = new Waypoint[this.m_connections.Length + 1];
			for (int i = 0; i < this.m_connections.Length; i++)
			{
				array[i] = this.m_connections[i];
			}
			array[this.m_connections.Length] = wp;
			this.m_connections = array;
		}
	}

	public void Disconnect(Waypoint wp)
	{
		int num = this.Find_connection(wp);
		if (num >= 0)
		{
			// Entries after the removed index shift down one. Example: removing B from [A,B,C]
			// gives [A,C].
			Waypoint[] array = new Waypoint[this.m_connections.Length - 1];
			for (int i = 0; i < array.Length; i++)
			{
				int num2 = i;
				if (i >= num)
				{
					num2 = i + 1;
				}
				array[i] = this.m_connections[num2];
			}
			this.m_connections = array;
		}
	}

	public void Disconnect_all()
	{
		// Each pass removes the first link in both directions, so the array shrinks until it is
		// empty.
		while (this.m_connections.Length > 0)
		{
			this.m_connections[0].Disconnect(this);
			this.Disconnect(this.m_connections[0]);
		}
	}

	public bool Is_connected_to(Waypoint wp)
	{
		return this.Find_connection(wp) > -1;
	}

	private int Find_connection(Waypoint wp)
	{
		for (int i = 0; i < this.m_connections.Length; i++)
		{
			if (this.m_connections[i] == wp)
			{
				return i;
			}
		}
		return -1;
	}

	private void OnDrawGizmosSelected()
	{
		this.Draw_connections();
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(base.transform.position, this.m_radius);
		this.Editor_check_connections();
	}

	/// <summary>
	/// Every non-null neighbour is linked back to this node. Connect ignores duplicates, so
	/// repeated gizmo draws leave the links unchanged.
	/// </summary>
	private void Editor_check_connections()
	{
		for (int i = 0; i < this.m_connections.Length; i++)
		{
			if (this.m_connections[i] != null)
			{
				this.m_connections[i].Connect(this);
			}
		}
	}

	public static void Draw_all_connections()
	{
		Waypoint[] array = (Waypoint[])UnityEngine.Object.FindObjectsOfType(typeof(Waypoint));
		foreach (Waypoint waypoint in array)
		{
			waypoint.Draw_connections();
		}
	}

	public void Draw_connections()
	{
		Gizmos.color = Color.green;
		for (int i = 0; i < this.m_connections.Length; i++)
		{
			if (this.m_connections[i] != null)
			{
				VelleZo.DrawGizmoLine(base.transform.position, this.m_connections[i].transform.position, Color.white, DebugLineType.StatePatrol);
			}
		}
	}

	public void OnDrawGizmos()
	{
		if (Waypoint.__draw_all_connections)
		{
			this.Draw_connections();
		}
	}
}
