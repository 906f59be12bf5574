/*
 * Holds a door list and returns its first door, or null when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CivDoorGraphNode : MonoBehaviour
{
	public List<Door> m_Doors = new List<Door>();

	public Door GetDoor()
	{
		if(m_Doors.Count > 0)
			return m_Doors[0];
		return null;
	}
}
