using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest step that picks the map location a quest takes place at: a fixed one, or a random one
/// that passes the filters. It reserves the pickup points the quest needs there, fills the location
/// into quest texts and pings the location on the map.
/// </summary>
public class QSelectLocation : QBase, QRemovePings.IQ_GetPing
{
	public enum SecureFilterType
	{
		noFilter,
		secureOnly,
		nonSecureOnly
	}

	[Tooltip("-1 = pick a random location that passes the filters below.")]
	public int m_LocationID = -1;
	public int m_DistrictMask = -1;
	public SecureFilterType m_SecureFilter;
	public int m_PickupPointCount;
	public bool m_NeedsDataTerminal;
	public bool m_NeedsVIPFriendly;
	public bool m_AddToPingList = true;

	private int m_SelectedLocationID = -1;
	private List<BasicInteractable> m_PickupInteractions = new List<BasicInteractable>();

	public class SaveQSelectLocation : QSave
	{
		public int m_SelectedLocationID = -1;
		public List<int> m_PickupIndices = new List<int>();
		public bool m_AddToPingList = true;

		public SaveQSelectLocation()
		{
		}

		public SaveQSelectLocation(QBase q)
			: base(q)
		{
			QSelectLocation select = (QSelectLocation)q;
			m_SelectedLocationID = select.m_SelectedLocationID;
			m_AddToPingList = select.m_AddToPingList;
			Location location = select.GetSelectedLocation();
			if (location != null)
			{
				foreach (BasicInteractable pickup in select.m_PickupInteractions)
				{
					m_PickupIndices.Add(location.m_PickupObjects.IndexOf(pickup));
				}
			}
		}
	}

	public override QSave ToSave()
	{
		return new SaveQSelectLocation(this);
	}

	public override void FromSave(QSave a)
	{
		base.FromSave(a);
		SaveQSelectLocation save = a as SaveQSelectLocation;
		if (save == null)
		{
			Debug.LogWarning("Trying to load SaveQSelectLocation with invalid info: " + a);
			return;
		}

		m_SelectedLocationID = save.m_SelectedLocationID;
		m_AddToPingList = save.m_AddToPingList;
		m_PickupInteractions.Clear();
		Location location = GetSelectedLocation();
		if (location != null)
		{
			foreach (int index in save.m_PickupIndices)
			{
				if (index >= 0 && index < location.m_PickupObjects.Count)
				{
					m_PickupInteractions.Add(location.m_PickupObjects[index]);
				}
			}
		}
	}

	/// <summary>
	/// For a fixed location, whether that location is VIP friendly; otherwise whether the random
	/// pick is asked to be.
	/// </summary>
	public bool VIPFriendly
	{
		get
		{
			if (m_LocationID >= 0)
			{
				LocationManager.LocationData data = Manager.GetLocationManager().GetLocationData(m_LocationID);
				return data != null && data.m_IsVIPFriendly;
			}
			return m_NeedsVIPFriendly;
		}
	}

	protected override void PerformAction()
	{
		base.PerformAction();
		GetLocation();
		UpdateNetworkedQuestBit();
		DoUpdatePings();
	}

	/// <summary>
	/// The selected location; the first call selects it and reserves its pickup points.
	/// </summary>
	public Location GetLocation()
	{
		if (m_SelectedLocationID < 0)
		{
			SelectLocation();
		}
		return GetSelectedLocation();
	}

	private Location GetSelectedLocation()
	{
		if (m_SelectedLocationID < 0)
		{
			return null;
		}
		LocationManager.LocationData data = Manager.GetLocationManager().GetLocationData(m_SelectedLocationID);
		return data != null ? data.m_Location : null;
	}

	private void SelectLocation()
	{
		LocationManager locationManager = Manager.GetLocationManager();
		Location location;
		if (m_LocationID >= 0)
		{
			LocationManager.LocationData data = locationManager.GetLocationData(m_LocationID);
			location = data != null ? data.m_Location : null;
		}
		else
		{
			// Locations already taken by other running quests are left out.
			List<int> taken = new List<int>();
			foreach (QSelectLocation other in FindObjectsOfType<QSelectLocation>())
			{
				if (other != this && other.m_SelectedLocationID >= 0)
				{
					taken.Add(other.m_SelectedLocationID);
				}
			}
			location = locationManager.GetRandomLocationWith(m_DistrictMask, m_SecureFilter, m_PickupPointCount, m_NeedsDataTerminal, m_NeedsVIPFriendly, taken);
		}

		if (location == null)
		{
			Debug.LogWarning("No location could be selected for quest step: " + name, transform);
			return;
		}

		m_SelectedLocationID = location.m_ID;
		m_PickupInteractions = m_PickupPointCount > 0 ? location.GetPickupInteractions(m_PickupPointCount) : new List<BasicInteractable>();
	}

	public Facility GetFacility()
	{
		Location location = GetLocation();
		return location != null ? location.GetFacility() : null;
	}

	public BasicInteractable GetPickupInteraction(int index)
	{
		GetLocation();
		if (index >= 0 && index < m_PickupInteractions.Count)
		{
			return m_PickupInteractions[index];
		}
		Debug.LogError("No pickup point " + index + " reserved at the location of " + name, transform);
		return null;
	}

	/// <summary>
	/// Fills the location's name and descriptions into a quest text; see Location.FilterText for
	/// the index.
	/// </summary>
	public string FilterDescription(string str, int index)
	{
		Location location = GetLocation();
		return location != null ? location.FilterText(str, index) : str;
	}

	public Transform GetPing()
	{
		if (m_AddToPingList && gameObject.activeInHierarchy)
		{
			Location location = GetSelectedLocation();
			return location != null ? location.transform : null;
		}
		return null;
	}

	public void AddPings()
	{
		m_AddToPingList = true;
		UpdateNetworkedQuestBit();
	}

	public void RemovePings()
	{
		m_AddToPingList = false;
		UpdateNetworkedQuestBit();
	}
}
