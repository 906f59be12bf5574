using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest action that picks a random facility among the map locations; the save keeps it by its
/// location.
/// </summary>
public class QASelectFacility : QuestAction
{
	private Location m_Location;

	public class SaveQASelectFacility : SaveQuestAction
	{
		public int m_LocationID = -1;

		public SaveQASelectFacility()
		{
		}

		public SaveQASelectFacility(int id, Location location)
			: base(id)
		{
			m_LocationID = location != null ? location.m_ID : -1;
		}
	}

	public override void Perform()
	{
		List<Location> withFacility = new List<Location>();
		foreach (LocationManager.LocationData data in Manager.GetLocationManager().m_Locations)
		{
			if (data.m_Location != null && data.m_Location.GetFacility() != null)
			{
				withFacility.Add(data.m_Location);
			}
		}
		m_Location = withFacility.Count > 0 ? withFacility[Random.Range(0, withFacility.Count)] : null;
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQASelectFacility(id, m_Location);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQASelectFacility save = a as SaveQASelectFacility;
		if (save != null && save.m_LocationID >= 0)
		{
			m_Location = Manager.GetLocationManager().GetLocationData(save.m_LocationID).m_Location;
		}
	}
}
