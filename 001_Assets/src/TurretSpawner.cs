using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Places a turret in the level: the server spawns the turret prefab here and again m_RespawnTime
/// after it asks to regenerate. The turret takes its group, power and security links and
/// placement from this spawner, and the hardwire points that name the spawner act on the turret.
/// </summary>
public class TurretSpawner : MonoBehaviour, Hardwireable.IHardwireListeners
{
    public TurretAI m_TurretPrefab;
    public float m_RespawnTime = 30f;

    private UID m_UID;
    private NetworkedNode m_NetworkedNode;
    private List<Hardwireable> m_HardwirePoints = new List<Hardwireable>();
    private TurretAI m_Instance;
    private bool m_RespawnPending;

    public UID Uid
    {
        get
        {
            return m_UID;
        }
    }

    public NetworkedNode NetworkedNode
    {
        get
        {
            return m_NetworkedNode;
        }
    }

    public IEnumerable<Hardwireable> HardwirePoints
    {
        get
        {
            return m_HardwirePoints;
        }
    }

    void Awake()
    {
        m_UID = GetComponent<UID>();
        m_NetworkedNode = GetComponent<NetworkedNode>();
    }

    void Start()
    {
        StartCoroutine(SpawnOnServer());
    }

    /// <summary>
    /// The level starts before its game's host does: the server places the turret once it runs.
    /// </summary>
    private IEnumerator SpawnOnServer()
    {
        while (!NetworkServer.active && !NetworkClient.active)
        {
            yield return null;
        }
        if (NetworkServer.active)
        {
            Spawn();
        }
    }

    private void Spawn()
    {
        if (m_TurretPrefab == null)
        {
            Debug.LogError("TurretSpawner without a turret prefab: " + name, this);
            return;
        }
        TurretAI turret = Instantiate(m_TurretPrefab, transform.position, transform.rotation) as TurretAI;
        turret.SetSpawnerSnid(m_UID.GetSNID());
        NetworkServer.Spawn(turret.gameObject);
        m_Instance = turret;
    }

    /// <summary>
    /// Server only: the turret is replaced by a new one after m_RespawnTime.
    /// </summary>
    public void RequestRespawn()
    {
        if (!m_RespawnPending)
        {
            m_RespawnPending = true;
            StartCoroutine(RespawnRoutine());
        }
    }

    private IEnumerator RespawnRoutine()
    {
        yield return new WaitForSeconds(m_RespawnTime);
        m_RespawnPending = false;
        if (m_Instance != null)
        {
            NetworkServer.Destroy(m_Instance.gameObject);
            m_Instance = null;
        }
        Spawn();
    }

    /// <summary>
    /// On a remote client: the turret that this spawner placed there.
    /// </summary>
    public void SetRemoteInstance(TurretAI _turret)
    {
        m_Instance = _turret;
    }

    public void UnregisterRemoteInstance(TurretAI _turret)
    {
        if (m_Instance == _turret)
        {
            m_Instance = null;
        }
    }

    public void AssignHardwireable(Hardwireable _h)
    {
        if (!m_HardwirePoints.Contains(_h))
        {
            m_HardwirePoints.Add(_h);
        }
    }

    /// <summary>
    /// The turret counts as hardwired while any of the spawner's points is.
    /// </summary>
    public void UpdateHardwired(bool _isHardwired)
    {
        if (m_Instance != null)
        {
            m_Instance.UpdateHardwired(m_HardwirePoints.Any(h => h.IsHardwired));
        }
    }
}
