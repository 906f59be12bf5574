/*
 * Keeps the registry of map locations as LocationData entries matched by integer ID, using a
 * linear search of m_Locations. At runtime each scene Location calls LocationAwake, which links it
 * to its data entry. The random pickers and filters consider only linked entries. Text getters
 * build localization tokens from the ID and look them up through TextManager, returning an empty
 * string when the ID is unknown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocationManager : MonoBehaviour
{
    public enum QuestLocationTag
    {
        NONE = 0,
        facility = 1,
        dataTerminal = 2,
        vipFriendly = 3,
        vipSpawnable = 4,
        pickupLocation = 5,
        secure = 6,
    }

    [Serializable]
    public class LocationData
    {
        /// <summary>
        /// Copies only the ID. The friendly name is set only for locations with an
        /// InformationTerminal and stays null otherwise. The Location link is made later by
        /// LocationAwake.
        /// </summary>
        public LocationData(Location loc)
        {
            m_ID = loc.m_ID;

            if (loc.GetComponent<InformationTerminal>())
            {
                m_FriendlyName = "Data Terminal";
            }
        }

        public int      m_ID;
        public string   m_FriendlyName;
        
        public string m_Name
        {
            // Token built from the ID, e.g. ID 42 gives "LOC_NAME_42". The description properties
            // below follow the same pattern.
            get { return "LOC_NAME_" + m_ID; }
        }
        public string   m_MapLegendToken;
        public District m_District;

        public District GetDistrict()
        {
            // The linked Location's own district takes precedence. The stored m_District is used
            // only while no Location is linked.
            if (m_Location != null)
                return m_Location.GetDistrict();

            return m_District;
        }

        /// <summary>
        /// A private field without SerializeField is not serialized by Unity, so the link exists
        /// only at runtime after LocationAwake.
        /// </summary>
        Location __Location;
        // Location this data relates to
        public Location m_Location
        {
            get { return __Location; }
            set { __Location = value; }
        }
        public string m_Description
        {
            get { return "LOC_DESC_" + m_ID; }
        }
        public string m_VIPDescription
        {
            get { return "LOC_DESC_VIP_" + m_ID; }
        }
        public string m_DATATerminalDescription
        {
            get { return "LOC_DESC_DATA_" + m_ID; }
        }
        public string m_PICKUPDescription
        {
            get { return "LOC_DESC_PICKUP_" + m_ID; }
        }

        public bool         m_IsVIPFriendly; //  Enough room to temporarily spawn agent/vip/mission items


        public Transform    m_IconObject; // GameObject that is instantiated as an icon, don't null this unless it gets destroyed
        public bool HasDataTerminal
        {
            get
            {
                // False while no Location is linked, and the same holds for HasEnoughPickupItems.
                return (m_Location != null && m_Location.m_DataTerminal != null);
            }
        }

        public bool HasEnoughPickupItems(int count)
        {
            return (m_Location != null) && m_Location.HasEnoughPickupItems(count);
        }

        public string GetDescription()
        {
            return TextManager.GetLoc(m_Description, true, false);
        }

        public string GetVIPDescription()
        {
            // Optional texts return an empty string when the token is absent. GetDescription and
            // GetName look up their tokens without this check.
            if (TextManager.HasToken(m_VIPDescription)) return TextManager.GetLoc(m_VIPDescription, true, false);

            return "";
        }

        public string GetDATADescription()
        {
            if (TextManager.HasToken(m_DATATerminalDescription)) return TextManager.GetLoc(m_DATATerminalDescription, true, false);

            return "";
        }

        public string GetPICKUPDescription()
        {
            if (TextManager.HasToken(m_PICKUPDescription)) return TextManager.GetLoc(m_PICKUPDescription, true, false);

            return "";
        }

        internal string GetName()
        {
            return TextManager.GetLoc(m_Name, true, false);
        }

        internal string GetMapLegendText()
        {
            if (TextManager.HasToken(m_MapLegendToken)) return TextManager.GetLoc(m_MapLegendToken, true, false);

            return "";
        }

        public int m_InfoID = -1;
    }

    [Serializable]
    public class Point
    {
        public Vector3 position;
        public Quaternion rotation;

        public Point(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }
    }

    public int m_LocationIDCounter = 0;

    public List<LocationData>   m_Locations = new List<LocationData>();
    [HideInInspector]
    public List<Point>[] m_PickupPoints;

    public LocationData GetLocationData(int id)
    {
        for (int i = 0; i < m_Locations.Count; ++i)
        {
            // Returns the first match. An unknown ID logs an error and returns null, so every
            // ID-based text getter below also logs before returning "".
            if (m_Locations[i].m_ID == id) return m_Locations[i];
        }

        Debug.LogError("Could not find data for location with id: " + id);
        return null;
    }

    void Start()
    {
    }

    public LocationData LocationAwake(Location location)
    {
        LocationData data = GetLocationData(location.m_ID);
        if (data != null)
        {
            // On a duplicate registration both objects are logged, but the newer Location still
            // replaces the old link.
            if (data.m_Location != null)
            {
                Debug.LogError("1 - Location has already been registered: " + location.transform, location.transform);
                Debug.LogError("2 - Location has already been registered: " + data.m_Location.transform, data.m_Location.transform);
            }
            data.m_Location = location;

        }
        else
        {
            // Returns null here, so callers must handle an unregistered Location.
            Debug.LogWarning("Trying to set the location on a non registered location: " + location, location.transform);
        }

        return data;
    }

    public Location GetRandomVIPLocation()
    {
        List<LocationData> validLocations = new List<LocationData>();
        for (int i = 0; i < m_Locations.Count; ++i)
        {
            if (m_Locations[i].m_Location != null && m_Locations[i].m_IsVIPFriendly)
            {
                validLocations.Add(m_Locations[i]);
            }
        }

        if (validLocations.Count > 0)
        {
            // Random.Range with int bounds excludes the maximum, so each valid entry is equally
            // likely.
            return validLocations[UnityEngine.Random.Range(0, validLocations.Count)].m_Location;
        }

        return null;
    }

    public Location GetRandomLocationWith(
        int districtMask, 
        QSelectLocation.SecureFilterType secureFilterType, 
        int pickupPointCount, 
        bool hasDataTerminal, 
        bool hasVIPFriendly, 
        List<int> locationIdsToIgnore)
    {
        List<LocationData> validLocations = new List<LocationData>();
        foreach (var l in m_Locations)
        {
            if (l.m_Location != null)
            {
                var secure = l.m_Location.IsSecure();
                // Each District value selects one mask bit. Example: a district with value 2
                // passes when bit 4 is set, as in mask 6 (binary 110).
                bool districtPasses = ((1 << ((int)l.GetDistrict())) & districtMask) > 0;
                // noFilter accepts both kinds. secureOnly and nonSecureOnly each accept only the
                // matching IsSecure result.
                bool secureIsCorrect = (secureFilterType == QSelectLocation.SecureFilterType.noFilter || (secure && secureFilterType == QSelectLocation.SecureFilterType.secureOnly) || (!secure && secureFilterType == QSelectLocation.SecureFilterType.nonSecureOnly));
                bool hasDataPasses = !hasDataTerminal || l.HasDataTerminal;
                // Unlike the other filters, the pickup check always applies and is decided by the
                // linked Location.
                bool hasPickupsPasses = l.HasEnoughPickupItems(pickupPointCount);
                bool vipFriendlyPasses = !hasVIPFriendly || l.m_IsVIPFriendly;
                // locationIdsToIgnore must not be null. The ID comes from the linked Location,
                // which matches the data ID that LocationAwake looked up.
                bool locationIdToBeIgnored = locationIdsToIgnore.Contains(l.m_Location.m_ID);

                if (districtPasses &&
                    secureIsCorrect &&
                    hasDataPasses &&
                    hasPickupsPasses &&
                    vipFriendlyPasses && 
                    !locationIdToBeIgnored)
                {
                    validLocations.Add(l);
                }
            }
        }

        if (validLocations.Count == 0)
        {
            // Returns null after the warning when no location passes every filter.
            Debug.LogWarning("Can not find any valid locations: districtMask " + districtMask + ", secureFilterType " + secureFilterType + ", pickupPointCount " + pickupPointCount + ", hasDataTerminal " + hasDataTerminal);
            return null;
        }

        return validLocations[UnityEngine.Random.Range(0, validLocations.Count)].m_Location;
    }

    internal string GetDescription(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetDescription();
        }

        return "";
    }

    internal string GetVIPDescription(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetVIPDescription();
        }

        return "";
    }

    internal string GetDATADescription(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetDATADescription();
        }

        return "";
    }

    internal string GetPICKUPDescription(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetPICKUPDescription();
        }

        return "";
    }

    internal string GetName(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetName();
        }

        return "";
    }

    internal string GetMapLegendText(int id)
    {
        LocationData data = GetLocationData(id);
        if (data != null)
        {
            return data.GetMapLegendText();
        }

        return "";
    }
}
