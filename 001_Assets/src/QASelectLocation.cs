using System.Collections.Generic;

/// <summary>
/// Quest action that picks the location of a quest: the fixed one, or a random one in the allowed
/// districts.
/// </summary>
public class QASelectLocation : QuestAction
{
	public int m_LocationID = -1;
	public int m_DistrictMask = -1;

	private Location m_Location;

	public class SaveQASelectLocation : SaveQuestAction
	{
		public int m_LocationID = -1;

		public SaveQASelectLocation()
		{
		}

		public SaveQASelectLocation(int id, Location location)
			: base(id)
		{
			m_LocationID = location != null ? location.m_ID : -1;
		}
	}

	public Location GetLocation()
	{
		return m_Location;
	}

	public override void Perform()
	{
		LocationManager locationManager = Manager.GetLocationManager();
		if (m_LocationID >= 0)
		{
			m_Location = locationManager.GetLocationData(m_LocationID).m_Location;
		}
		else
		{
			m_Location = locationManager.GetRandomLocationWith(m_DistrictMask, QSelectLocation.SecureFilterType.noFilter, 0, false, false, new List<int>());
		}
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQASelectLocation(id, m_Location);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQASelectLocation save = a as SaveQASelectLocation;
		if (save != null && save.m_LocationID >= 0)
		{
			m_Location = Manager.GetLocationManager().GetLocationData(save.m_LocationID).m_Location;
		}
	}
}
