using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest reaction that pings its relay beacons on the map, until the pings are removed; the ping
/// flag is saved.
/// </summary>
public class QRelayBeaconPings : QuestReaction, QRemovePings.IQ_GetPings
{
	public List<RelayBeacon> m_Beacons = new List<RelayBeacon>();
	public bool m_AddToPingList = true;

	public class SaveQRelayBeaconPings : SaveQuestReaction
	{
		public bool m_AddToPingList = true;

		public SaveQRelayBeaconPings()
		{
		}

		public SaveQRelayBeaconPings(int id, QRelayBeaconPings r)
			: base(id, r.GetSavedActions())
		{
			m_AddToPingList = r.m_AddToPingList;
		}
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

	public override SaveQuestReaction ToSave(int id)
	{
		return new SaveQRelayBeaconPings(id, this);
	}

	public override void FromSave(SaveQuestReaction a)
	{
		base.FromSave(a);
		SaveQRelayBeaconPings save = a as SaveQRelayBeaconPings;
		if (save != null)
		{
			m_AddToPingList = save.m_AddToPingList;
		}
	}
}
