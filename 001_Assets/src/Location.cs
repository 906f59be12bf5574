/*
 * Marks a point in the world that a location manager describes by m_ID, and gathers what belongs
 * to it: an optional facility, a data terminal, a reinforcements point and a pool of pickup
 * objects. Awake registers with the manager and switches every pickup off, so an inactive pickup
 * counts as free for HasEnoughPickupItems and GetPickupInteractions. Start finds the compound
 * around this position through the tile map and adds itself to it. The text getters pass m_ID to
 * the location manager, and FilterText puts their results in place of tag placeholders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Location : MonoBehaviour, InfoManager.IGetMapToolTipText
{
	public InformationTerminal m_DataTerminal;

	[HideInInspector]
	public int m_ID = -1;

	public Facility m_Facility;

	/// <summary>
	/// An inactive entry counts as a free pickup point.
	/// </summary>
	public List<BasicInteractable> m_PickupObjects = new List<BasicInteractable>();

	/// <summary>
	/// Copy of the location data's icon prefab, parented to this transform; null until EnableIcon
	/// creates it.
	/// </summary>
	private Transform m_Icon;

	public Transform m_ReinforcementsPosition;

	/// <summary>
	/// Falls back to this object's own position when no reinforcements transform is set.
	/// </summary>
	public Vector3 GetReinforcementsLocation()
	{
		if (m_ReinforcementsPosition != null)
		{
			return m_ReinforcementsPosition.position;
		}
		return base.transform.position;
	}

	private void Awake()
	{
		if (m_ID >= 0)
		{
			LocationManager.LocationData locationData = Manager.GetLocationManager().LocationAwake(this);
		}
		for (int i = 0; i < m_PickupObjects.Count; i++)
		{
			BasicInteractable basicInteractable = m_PickupObjects[i];
			// Null entries are removed in place, and stepping i back keeps the element that shifts
			// into slot i from being skipped.
			if (basicInteractable == null)
			{
				m_PickupObjects.RemoveAt(i);
				i--;
				continue;
			}
			// The UID's Awake and OnEnable are called directly, just before the pickup is switched
			// off below.
			UID component = basicInteractable.gameObject.GetComponent<UID>();
			if (component != null)
			{
				component.Awake();
				component.OnEnable();
			}
			basicInteractable.gameObject.SetActive(false);
		}
		// Removed again in OnDestroy, so the static event stops calling this component once it is
		// destroyed.
		SaveGame.OnReset += OnReset;
	}

	/// <summary>
	/// Only the first reset pass (pass 0) removes the icon; later passes do nothing here.
	/// </summary>
	private void OnReset(int pass, bool lastPass)
	{
		if (pass == 0)
		{
			DestroyIcon();
		}
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void DestroyIcon()
	{
		if (m_Icon != null)
		{
			Manager.Destroy(m_Icon.gameObject);
			m_Icon = null;
		}
	}

	private void CreateIcon()
	{
		// Any existing icon is destroyed first, so there is at most one; if the location data has
		// no icon prefab, m_Icon stays null.
		DestroyIcon();
		LocationManager.LocationData locationData = Manager.GetLocationManager().GetLocationData(m_ID);
		if (locationData.m_IconObject != null)
		{
			m_Icon = UnityEngine.Object.Instantiate(locationData.m_IconObject, base.transform.position, Quaternion.identity) as Transform;
			m_Icon.name = locationData.GetName() + "_ICON";
			m_Icon.SetParent(base.transform);
		}
	}

	private void Start()
	{
		// Logs an error and skips registration when the position is in no compound area, or the
		// area has no parent compound.
		CompoundArea compoundArea = TileMap.Get().GetCompoundArea(base.transform.position);
		if (compoundArea == null)
		{
			UnityEngine.Debug.LogError(" Location gets a null CompoundArea " + Utils.fullname(base.transform) + " id " + m_ID, base.gameObject);
			return;
		}
		Compound parent = compoundArea.GetParent();
		if (parent == null)
		{
			UnityEngine.Debug.LogError(" Location gets a null compound " + Utils.fullname(base.transform) + " id " + m_ID + " ca " + Utils.fullname(compoundArea.transform), base.gameObject);
		}
		else
		{
			parent.AddLocation(this);
		}
	}

	private void OnDrawGizmos()
	{
		if (base.enabled)
		{
			Gizmos.DrawIcon(base.transform.position + Vector3.up * 0.5f, "LocationIcon.png");
		}
	}

	/// <summary>
	/// Editor lines from the location to its links: white to the facility, orange to the terminal,
	/// blue to each pickup, light green to the reinforcements point.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (!base.enabled)
		{
			return;
		}
		if (m_Facility != null)
		{
			Gizmos.color = new Color(1f, 1f, 1f);
			Gizmos.DrawLine(base.transform.position, m_Facility.transform.position);
		}
		if (m_DataTerminal != null)
		{
			Gizmos.color = new Color(1f, 0.5f, 0f);
			Gizmos.DrawLine(base.transform.position, m_DataTerminal.transform.position);
		}
		Gizmos.color = new Color(0f, 0.5f, 1f);
		foreach (BasicInteractable pickupObject in m_PickupObjects)
		{
			if (pickupObject != null)
			{
				Gizmos.DrawLine(base.transform.position, pickupObject.transform.position);
			}
		}
		Gizmos.color = new Color(0.5f, 1f, 0.5f);
		if (m_ReinforcementsPosition != null)
		{
			Gizmos.DrawLine(base.transform.position, m_ReinforcementsPosition.position);
		}
	}

	public bool IsSecure()
	{
		return TileMap.Get().IsTileSecure(base.transform.position);
	}

	/// <summary>
	/// Counts inactive pickups; with 3 of 5 inactive, a count of 3 gives true and 4 gives false.
	/// </summary>
	public bool HasEnoughPickupItems(int count)
	{
		int num = 0;
		foreach (BasicInteractable pickupObject in m_PickupObjects)
		{
			if (!pickupObject.gameObject.activeSelf)
			{
				num++;
			}
		}
		return num >= count;
	}

	/// <summary>
	/// Picks count distinct free pickups at random, removing each chosen one from the candidate
	/// list so it can't be picked twice. If count is more than the free pickups, it logs an error
	/// and returns all of them; a count of zero or less returns an empty list.
	/// </summary>
	public List<BasicInteractable> GetPickupInteractions(int count)
	{
		List<BasicInteractable> list = new List<BasicInteractable>();
		List<BasicInteractable> list2 = new List<BasicInteractable>();
		foreach (BasicInteractable pickupObject in m_PickupObjects)
		{
			if (!pickupObject.gameObject.activeSelf)
			{
				list.Add(pickupObject);
			}
		}
		if (count > list.Count)
		{
			UnityEngine.Debug.LogError("ERROR: Trying to get more pickup points then there are available.", base.transform);
			return list;
		}
		while (count > 0)
		{
			int index = UnityEngine.Random.Range(0, list.Count);
			list2.Add(list[index]);
			list.RemoveAt(index);
			count--;
		}
		return list2;
	}

	public string GetDescription()
	{
		return Manager.GetLocationManager().GetDescription(m_ID);
	}

	public string GetVIPDescription()
	{
		return Manager.GetLocationManager().GetVIPDescription(m_ID);
	}

	public string GetDATADescription()
	{
		return Manager.GetLocationManager().GetDATADescription(m_ID);
	}

	public string GetPICKUPDescription()
	{
		return Manager.GetLocationManager().GetPICKUPDescription(m_ID);
	}

	public string GetName()
	{
		return Manager.GetLocationManager().GetName(m_ID);
	}

	public District GetDistrict()
	{
		return TileMap.Get().GetDistrict(base.transform.position);
	}

	/// <summary>
	/// An index of zero or less replaces the plain tags, and an index of zero or more replaces the
	/// numbered tags, so index 0 runs both passes and the default -1 only the first. The name is
	/// wrapped in the quest highlight format.
	/// </summary>
	public string FilterText(string s, int index = -1)
	{
		if (index <= 0)
		{
			s = s.Replace("<LOCATION_PICKUP_DESCRIPTION>", GetPICKUPDescription());
			s = s.Replace("<LOCATION_DATA_DESCRIPTION>", GetDATADescription());
			s = s.Replace("<LOCATION_VIP_DESCRIPTION>", GetVIPDescription());
			s = s.Replace("<LOCATION_DESCRIPTION>", GetDescription());
			s = s.Replace("<LOCATION>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + GetName() + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
		}
		if (index >= 0)
		{
			Debug.LogWarning("This is old and should be removed!");
			s = s.Replace("<LOCATION_VIP_DESCRIPTION_" + index + ">", GetVIPDescription());
			s = s.Replace("<LOCATION_DESCRIPTION_" + index + ">", GetDescription());
			s = s.Replace("<LOCATION_" + index + ">", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + GetName() + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
		}
		return s;
	}

	public Facility GetFacility()
	{
		if (m_Facility != null)
		{
			return m_Facility;
		}
		// With no facility assigned, falls back to a Facility on this same object, and returns
		// null if there is none.
		return GetComponent<Facility>();
	}

	public Vector3 GetSpawnPosition()
	{
		// Prefers the nearest graph-node group within 30 units; otherwise uses this object's
		// position.
		UID closestGroup = AIWorld.Get().GetClosestGroup(GroupID.GraphNodes, base.transform.position, 30f);
		if (closestGroup != null)
		{
			return closestGroup.transform.position;
		}
		return base.transform.position;
	}

	public string GetMapToolTipText()
	{
		return GetName();
	}

	public string GetMapLegendText()
	{
		return Manager.GetLocationManager().GetMapLegendText(m_ID);
	}

	public void EnableIcon()
	{
		// Only builds the icon when none exists; after a reset destroys it, the next call builds
		// it again.
		if (m_Icon == null)
		{
			CreateIcon();
		}
	}
}
