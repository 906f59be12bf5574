using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Repairs destroyed things after their wait: when a repairable's time is up, a free repair drone
/// is sent to it and the thing comes back when the drone is done; with no drone left it comes back
/// by itself. The remaining times are saved through Repairable.
/// </summary>
public class RepairDroneManager : MonoBehaviour
{
    private static RepairDroneManager ms_Instance;

    private Dictionary<Repairable, float> m_RepairAt = new Dictionary<Repairable, float>();
    private List<RepairDrone> m_FreeDrones = new List<RepairDrone>();
    private Dictionary<RepairDrone, Repairable> m_Jobs = new Dictionary<RepairDrone, Repairable>();
    private List<Repairable> m_Due = new List<Repairable>();

    public static RepairDroneManager Get()
    {
        if (ms_Instance == null)
        {
            ms_Instance = new GameObject("RepairDroneManager").AddComponent<RepairDroneManager>();
        }
        return ms_Instance;
    }

    void Awake()
    {
        ms_Instance = this;
    }

    void Start()
    {
        foreach (RepairDrone drone in FindObjectsOfType<RepairDrone>())
        {
            drone.Set_manager(this);
            m_FreeDrones.Add(drone);
        }
    }

    /// <summary>
    /// The repairable comes back _time seconds from now.
    /// </summary>
    public void RequestRepair(Repairable _repairable, float _time)
    {
        m_RepairAt[_repairable] = Time.time + _time;
    }

    /// <summary>
    /// Seconds left before the repair starts; 0 when none is waiting.
    /// </summary>
    public float GetRemainingTime(Repairable _repairable)
    {
        float at;
        return m_RepairAt.TryGetValue(_repairable, out at) ? Mathf.Max(0f, at - Time.time) : 0f;
    }

    void Update()
    {
        m_Due.Clear();
        foreach (KeyValuePair<Repairable, float> pair in m_RepairAt)
        {
            if (pair.Value <= Time.time)
            {
                m_Due.Add(pair.Key);
            }
        }
        foreach (Repairable repairable in m_Due)
        {
            m_RepairAt.Remove(repairable);
            if (repairable == null)
            {
                continue;
            }
            if (m_FreeDrones.Count > 0)
            {
                RepairDrone drone = m_FreeDrones[m_FreeDrones.Count - 1];
                m_FreeDrones.RemoveAt(m_FreeDrones.Count - 1);
                m_Jobs[drone] = repairable;
                drone.Repair_object(repairable.transform);
            }
            else
            {
                repairable.Repair();
            }
        }
    }

    /// <summary>
    /// The drone has nothing more to do: what it went to repair comes back and it is free again.
    /// </summary>
    public void Repair_finished(RepairDrone _drone)
    {
        Repairable repairable;
        if (m_Jobs.TryGetValue(_drone, out repairable))
        {
            m_Jobs.Remove(_drone);
            if (repairable != null)
            {
                repairable.Repair();
            }
        }
        if (!m_FreeDrones.Contains(_drone))
        {
            m_FreeDrones.Add(_drone);
        }
    }

    /// <summary>
    /// The drone is gone: its repair is done without it.
    /// </summary>
    public void Repair_drone_destroyed(RepairDrone _drone)
    {
        m_FreeDrones.Remove(_drone);
        Repairable repairable;
        if (m_Jobs.TryGetValue(_drone, out repairable))
        {
            m_Jobs.Remove(_drone);
            if (repairable != null)
            {
                repairable.Repair();
            }
        }
    }
}
