/*
 * Holds the game-wide list of relay beacons and the current respawn beacon in a plain singleton:
 * Init creates it, and Get returns it, or null before Init. Beacons add themselves to m_Beacons in
 * their Start, and the manager answers district queries over that list. It passes network state
 * changes to beacons by SUID and refreshes every beacon's map icon whenever the district changes
 * or the respawn beacon is reassigned. It also raises OnRelayBeaconActivated and looks up and
 * delivers the fast-travel tutorial message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RelayBeaconManager
{
    public delegate void OnRelayBeaconActivatedDelegate(RelayBeacon r);

    static RelayBeaconManager m_inst;

    /// <summary>
    /// Filled by each beacon's Start; nothing in this class removes entries.
    /// </summary>
    public List<RelayBeacon> m_Beacons = new List<RelayBeacon>();

    protected Messaging.GameMessage m_FastTravelTuteMessage;

    public static readonly string TutorialEndBeaconName = "RelayBeacon_TutorialEnd";

    // Note, its only valid to have 1 Respawn Beacon per City District.
    RelayBeacon         m_RespawnBeacon;

    // Events
    public event OnRelayBeaconActivatedDelegate OnRelayBeaconActivated;

    public Messaging.GameMessage FastTravelTuteMessage
    {
        get
        {
            // Looked up lazily; while the message manager is missing or the message is not found,
            // the lookup is retried on each access.
            if (m_FastTravelTuteMessage == null && Manager.GetMessageManager())
            {
                m_FastTravelTuteMessage = Manager.GetMessageManager().FindMessageWithHeadingToken("STORY_TUTE_FAST_TRAVEL_TITLE");
            }

            return m_FastTravelTuteMessage;
        }
    }

    public static RelayBeaconManager Get()
    {
        return m_inst;
    }

    /// <summary>
    /// Sends every registered beacon's current flag to the network, one RPC per beacon.
    /// </summary>
    public static void NetworkBroadcastBeaconStates()
    {
        var manager = Get();
        foreach (var beacon in manager.m_Beacons)
        {
            NetworkGameManager.Get().CallRpcSetRelayBeaconState(beacon.Activated, beacon.GetComponent<UID>().GetSUID());
        }
    }

    public void InvokeOnRelayBeaconActivated(RelayBeacon r)
    {
        if (OnRelayBeaconActivated != null)
        {
            OnRelayBeaconActivated(r);
        }
    }

    public static void Init()
    {
        m_inst = new RelayBeaconManager();
        // Init must run after ProgressionManager exists, since it subscribes to that manager's
        // district-change event.
        ProgressionManager.Get().OnDistrictChange += m_inst.OnDistrictChange;
    }

    public void OnDistrictChange(District d)
    {
        foreach (var beacon in m_Beacons)
        {
            beacon.UpdateIcon();
        }
    }

    public RelayBeacon RespawnBeacon
    {
        get
        {
            return m_RespawnBeacon;
        }
        set
        {
            // Every icon is refreshed after the respawn beacon is reassigned, including when it is
            // set to null.
            m_RespawnBeacon = value;
            foreach (var beacon in m_Beacons)
            {
                beacon.UpdateIcon();
            }
        } 
    }

    public RelayBeacon GetBossBeacon(int index)
    {
        foreach (RelayBeacon beacon in m_Beacons)
        {
            // Returns the first beacon with a matching index; calling this with -1 returns the
            // first regular beacon.
            if (beacon.m_BossBeaconIndex == index)
            {
                return beacon;
            }
        }

        return null;
    }


    internal int GetActiveBeaconCount(District d)
    {
        int activeBeacons = 0;
        foreach (RelayBeacon beacon in m_Beacons)
        {
            if (beacon.IsActive() && beacon.GetDistrict() == d)
            {
                ++activeBeacons;
            }
        }
        return activeBeacons;
    }

    /// <summary>
    /// Returns true for a district with no beacons, since only an inactive beacon in that district
    /// returns false.
    /// </summary>
    internal bool AllBeaconsInDistrictAreActive(District d)
    {
        foreach (RelayBeacon beacon in m_Beacons)
        {
            if (!beacon.IsActive() && beacon.GetDistrict() == d)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// B59456-  Called when player interacts with a FT beacon. 
    /// </summary>
    public static void SetClosestActiveAsRespawnBeacon(AgentAI a = null)
    {
        if (a == null)
        {
            a = AgentAI.FirstAgentAi(false);
        }

        if (a != null)
        {
            var beaconConnection = a.GetComponent<RelayBeaconConnection>();
            if (beaconConnection != null)
            {
                // Writes the field directly, so no icons are refreshed. The chosen beacon is the
                // nearest active, non-boss beacon in the current district, and it may be null.
                Get().m_RespawnBeacon = beaconConnection.GetClosestBeacon();
            }
        }
    }


    public RelayBeacon GetClosestActiveBeacon(Vector3 pos)
    {
        Vector3 _pos = pos;
        return GetClosestBeaconWhere((_pos), (_beacon) => _beacon.IsActive());
    }

    /// <summary>
    /// find the closest beacon where and condition is true
    /// </summary>
    public RelayBeacon GetClosestBeaconWhere(Vector3 _pos, Predicate<RelayBeacon> _match)
    {
        RelayBeacon res  = null;
        // Only beacons in the same district as _pos are considered; null comes back if none match
        // the predicate.
        float       len2 = 100000000000f;
        
        foreach (var beacon in m_Beacons)
        {
            if (_match(beacon) && beacon.GetDistrict() == TileMap.Get().GetDistrict(_pos))
            {
                float len = (beacon.transform.position - _pos).magnitude;
                if (len < len2)
                {
                    len2 = len;
                    res = beacon;
                }
            }
        }

        return res;
    }

    public bool FastTravelMessageDelivered()
    {                          
        return Manager.GetMessageManager() && Manager.GetMessageManager().Delivered(FastTravelTuteMessage);
    }

    public void DeliverFastTravelMessage()
    {        
        Manager.GetMessageManager().DeliverMessage(FastTravelTuteMessage);            
    }

    public void ActivateAllForDistrict(District district)
    {
        // Goes through the Activated setter, so on a host each newly activated beacon is broadcast
        // over the network and may trigger an autosave.
        var beaconsInDistrict = m_Beacons.Where(b => b.GetDistrict() == district);
        foreach (var beacon in beaconsInDistrict)
        {
            if (!beacon.Activated )
            {
                // If we do this for a cluster and then spawn at it, the 'nearest beacon' will be unclear.
                beacon.Activated = true;
            }
        }
    }

    /// <summary>
    /// B60528: Find and return beacon linked to end of tutorial
    /// </summary>
    public RelayBeacon GetTutorialEndBeacon()
    {
        // Matches the beacon's GameObject name exactly; when none matches, a warning is logged and
        // null is returned.
        var beacon = m_Beacons.FirstOrDefault(b => b.name == TutorialEndBeaconName);
        if (!beacon)
        {
            Debug.LogWarningFormat("Could not locate end of tutorial beacon {0}", TutorialEndBeaconName);
        }
        return beacon;
    }

    /// <summary>
    /// Called forom network manager to set a beacon as activated
    /// </summary>
    public void SetBeaconState(bool a, uint suid)
    {
        // Resolves the network id to a UID, then to a beacon on the same object; unknown ids or
        // objects without a beacon are ignored.
        var uid = AIWorld.Get().GetSUID(suid);
        if (uid != null)
        {
            var beacon = uid.GetComponent<RelayBeacon>();
            if (beacon != null)
            {
                beacon.DoSetActivated(a);
            }
        }
    }
}
