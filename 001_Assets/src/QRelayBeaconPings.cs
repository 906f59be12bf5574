using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest reaction that pings its relay beacons on the map, until the pings are removed.
/// </summary>
public class QRelayBeaconPings : QuestReaction, QRemovePings.IQ_GetPings
{
	public List<RelayBeacon> m_Beacons = new List<RelayBeacon>();
	public bool m_AddToPingList = true;

	public class SaveQRelayBeaconPings : SaveQuestReaction
	{
	}

	public List<Transform> GetPings()
	{
		List<Transform> list = new List<Transform>();
		if (m_AddToPingList && gameObject.activeInHierarchy)
		{
			foreach (RelayBeacon beacon in m_Beacons)
			{
				if (beacon != null)
				{
					list.Add(beacon.transform);
				}
			}
		}
		return list;
	}

	public Transform GetPing()
	{
		List<Transform> pings = GetPings();
		return pings.Count > 0 ? pings[0] : null;
	}

	public void AddPings()
	{
		m_AddToPingList = true;
	}

	public void RemovePings()
	{
		m_AddToPingList = false;
	}
}
