/*
 * Gives an entity a periodic link to the relay beacons around it. About every two seconds it scans
 * all beacons registered in RelayBeaconManager and caches both the nearest beacon and the nearest
 * active one. While the nearest beacon is active and within 8 units, it grants regeneration and
 * wanted-level modifiers. Each modifier lasts half a second longer than the ping interval, so
 * bonuses stay continuous between pings and lapse soon after the entity leaves range. Other
 * systems query the cached beacons, range and spawn points, and the effect system reads the
 * health-regen flag it sets.
 */
using UnityEngine;
using System.Collections;

public class RelayBeaconConnection : MonoBehaviour, IEffectCanHazSome
{
    public const float m_InRangeDistance = 8.0f;

    /// <summary>
    /// Countdown to the next ping; Start seeds it randomly between 0 and m_PingTime so entities do
    /// not all scan in the same frame.
    /// </summary>
    private float m_PingTimer = 0.0f;
    private float m_PingTime = 2.0f;

    RelayBeacon m_ClosestActiveBeacon = null;
    RelayBeacon m_ClosestBeacon = null;
    Modifiers m_Mods = null;
    /// <summary>
    /// Unique source id passed with each modifier, tying every bonus from this connection to one
    /// source.
    /// </summary>
    ulong m_uid = 0UL;
    bool m_IsCloseToBeacon = false;

    void Start()
    {
        m_uid = UID.CreateUniqueID();
        m_Mods = GetComponent<Modifiers>();
        m_PingTimer = Random.value * m_PingTime;
        Update();
    }

    void Update()
    {
        m_PingTimer -= Time.deltaTime;
        if (m_PingTimer <= 0.0f)
        {
            m_IsCloseToBeacon = false;
            // The interval is added rather than reset, so any overshoot from the frame time
            // carries into the next countdown.
            m_PingTimer += m_PingTime;
            float distToClosestActiveBeacon = PingBeacons();

            // When the nearest beacon is active it is also the nearest active beacon, so the
            // returned distance is measured to that same beacon.
            if (m_ClosestBeacon != null && m_ClosestBeacon.IsActive() && distToClosestActiveBeacon <= m_InRangeDistance && m_Mods != null)
            {
                m_IsCloseToBeacon = true;
                // Each modifier lasts 2.5 seconds at the default interval, covering the 2-second
                // gap to the next ping.
                m_Mods.AddModifier(ModifierType.AmmoRegen, 2.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.HealthRegenRate, 1.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.HealthRegenRateMultiplier, 7.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.ShieldStunRegenMultiplier, 7.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.ShieldRegenWaitTimeMultiplier, 0.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.ShieldRegenRate, 20.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.ArmorRegenRateOffset, 5.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.EnergyRegenRateMultiplier, 5.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
                m_Mods.AddModifier(ModifierType.WantedLevelReductionOffset, 3.0f, m_PingTime + 0.5f, m_uid, ModifierType.NONE, null);
            }
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.General, transform, "In range of relaybeacon: " + IsInRange(), true);
        }
    }

    public void GetFXIDsMask(ref System.Collections.BitArray mask)
    {
        // Raises the health-regen effect only while in beacon range and only for a living,
        // conscious entity below full health.
        if (m_IsCloseToBeacon)
        {
            AIEntity aiEntity = GetComponent<AIEntity>();
            if(!aiEntity.m_Dead && aiEntity.m_Concious
                && aiEntity.GetHealthPct() < 1f) {
                mask[(int)EffectManager.EffectID.HealthRegen] = true;
            }
        }
    }

    public bool IsGoodConnection()
    {
        // True when the nearest beacon is also the nearest active one, and also when both are
        // null.
        return m_ClosestActiveBeacon == m_ClosestBeacon;
    }

    public bool IsInRange()
    {
        // A debug option forces every entity to count as in range.
        if (DebugOptions.Get().m_IgnoreDistanceToRelayBeacon)
        {
            return true;
        }
        if (m_ClosestBeacon == null || !m_ClosestBeacon.IsActive())
        {
            return false;
        }

        float dist = (transform.position - m_ClosestBeacon.transform.position).magnitude;
        return dist <= m_InRangeDistance;
    }

    public float PingBeacons()
    {
        // Start value is larger than any expected squared distance, so the first beacon always
        // replaces it.
        float closestLenSqr = 10000000000000.0f;
        float closestActiveLenSqr = 10000000000000.0f;
        RelayBeacon closestBeacon = null;
        RelayBeacon closestActiveBeacon = null;

        for (int i = 0; i < RelayBeaconManager.Get().m_Beacons.Count; ++i)
        {
            float testLenSqr = (transform.position - RelayBeaconManager.Get().m_Beacons[i].transform.position).sqrMagnitude;
            if (testLenSqr < closestLenSqr)
            {
                closestLenSqr = testLenSqr;
                closestBeacon = RelayBeaconManager.Get().m_Beacons[i];
            }

            if (testLenSqr < closestActiveLenSqr && RelayBeaconManager.Get().m_Beacons[i].IsActive())
            {
                closestActiveLenSqr = testLenSqr;
                closestActiveBeacon = RelayBeaconManager.Get().m_Beacons[i];
            }
        }
        
        if (m_ClosestBeacon != closestBeacon)
        {
            BeaconChange (closestBeacon);
        }

        if (m_ClosestActiveBeacon != closestActiveBeacon)
        {
            ActiveBeaconChange (closestActiveBeacon);
        }

        // With no active beacon this returns about 3.16 million (the root of 1e13), far beyond the
        // 8-unit range, so no bonuses apply.
        return Mathf.Sqrt(closestActiveLenSqr);
    }

    void BeaconChange(RelayBeacon rb)
    {
        m_ClosestBeacon = rb;        
    }

    void ActiveBeaconChange(RelayBeacon rb)
    {
        m_ClosestActiveBeacon = rb;        
    }

    public Transform GetRespawnBeaconSpawnPoint(int index)
    {
        return RelayBeaconManager.Get().RespawnBeacon != null ? RelayBeaconManager.Get().RespawnBeacon.m_SpawnPoints[index] : null; 
    }

    public Transform GetClosestSpawnPoint(int index)
    {
        if (m_ClosestActiveBeacon == null)
        {
            return null;
        }
        return m_ClosestActiveBeacon.m_SpawnPoints[index];
    }

    public RelayBeacon GetClosestActiveBeacon()
    {
        return m_ClosestActiveBeacon;
    }

    public RelayBeacon GetClosestBeacon()
    {
        // Unlike the cached result from PingBeacons, this recomputes and keeps only active,
        // non-boss beacons in the current district; it returns null if none qualify.
        float closestLenSqr = 10000000000000.0f;
        RelayBeacon closestBeacon = null;
        var currentDistrict = ProgressionManager.Get().CurrentDistrict;

        for (int i = 0; i < RelayBeaconManager.Get().m_Beacons.Count; ++i)
        {
            float testLenSqr = (transform.position - RelayBeaconManager.Get().m_Beacons[i].transform.position).sqrMagnitude;
            if (testLenSqr < closestLenSqr && RelayBeaconManager.Get().m_Beacons[i].IsActive()
                && RelayBeaconManager.Get().m_Beacons[i].GetDistrict() == currentDistrict
                && !RelayBeaconManager.Get().m_Beacons[i].IsBossBeacon)
            {
                closestLenSqr = testLenSqr;
                closestBeacon = RelayBeaconManager.Get().m_Beacons[i];
            }
        }

        return closestBeacon;
    }
};
