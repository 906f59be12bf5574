/*
 * Drives civilian AI entities: a static set of civilian waypoints gathered from the scene's
 * GraphNodes supplies spawn positions and flee targets. In Awake each instance sets up its
 * locomotion and speed, and it can be handed jobs that are pushed onto its state stack. A static
 * counter of active civilians changes as instances are enabled and disabled, gated by TrashMan's
 * spawning and pre-allocating flags. The per-civilian ability list is a network-synchronized
 * SyncListInt. The static constructor registers its message handler under a fixed ID, Awake binds
 * the list to the instance with that same ID, and OnSerialize/OnDeserialize write and read it
 * after the base class's data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class CivilianAI : AIEntity
{
    public static int ms_Active = 0; // number of active civilians
    readonly SyncListInt m_SyncedCivAbilities = new SyncListInt();
    static int kListm_SyncedCivAbilities;

    public static List<GraphNode> ms_Waypoints;
    public static List<GraphNode> ms_WaypointsCivSpawn;

    public int m_BaseSpawnWeight = 1;

    [HideInInspector]
    public int m_BasicInteractHack;

    static CivilianAI()
    {
        // The same ID is passed to RegisterSyncListDelegate here and to InitializeBehaviour in
        // Awake; keep them equal so incoming list messages reach this list.
        kListm_SyncedCivAbilities = 1635335345;
        NetworkBehaviour.RegisterSyncListDelegate(typeof(CivilianAI), kListm_SyncedCivAbilities, InvokeSyncListm_SyncedCivAbilities);
        NetworkCRC.RegisterBehaviour("CivilianAI", 0);
    }

	public override SyncListInt GetSyncedAbilities()
	{
        return m_SyncedCivAbilities;
    }

	public override void OnEnable ()
    {
        base.OnEnable();
        // Only enables that happen while TrashMan.m_Spawning is set are counted.
        if (TrashMan.m_Spawning)
            ++ms_Active;
    }

    public override void OnDisable ()
    {
        base.OnDisable();

        // Disables during TrashMan pre-allocation are not subtracted from ms_Active.
        if (!TrashMan.m_PreAllocating)
            --ms_Active;
    }

    public static void InitWayPoints ()
    {
        // Rebuilds both lists from scratch on each call: ms_Waypoints gets each wander node on
        // valid ground, and ms_WaypointsCivSpawn gets the subset allowed to spawn civilians.
        ms_Waypoints = new List<GraphNode>();
        ms_WaypointsCivSpawn = new List<GraphNode>();
        GraphNode[] ns = FindObjectsOfType(typeof(GraphNode)) as GraphNode[];

        foreach (GraphNode n in ns)
        {
            if (n.m_IsOnValidGround &&
                (n.m_GraphTypes & GraphTypes.CivilianWander) != 0)
            {
                ms_Waypoints.Add(n);

                if ((n.m_GraphTypes & GraphTypes.NoCivSpawn) == 0)
                {
                    // A node qualifies for spawning only if at least one non-null m_Next neighbour
                    // is also a wander node; the break keeps it from being added twice, and null
                    // entries are logged and skipped.
                    foreach (GraphNode n2 in n.m_Next)
                    {
                        if(n2==null)
                        {
                            VelleZo.LogError(" null in next for graphnode "+n, n.gameObject);
                        }
                        else if((n2.m_GraphTypes & GraphTypes.CivilianWander) != 0)
                        {
                            ms_WaypointsCivSpawn.Add(n);
                            break;
                        }
                    }
                }
            }
        }
    }

	// Use this for initialization
	public new void Awake ()
    {
        base.Awake();
        // Each civilian gets its own speed factor between 0.3 and 0.7.
        Networkm_SpeedAdjust = Random.Range(0.3f, 0.7f);
        // These layers are removed from this civilian's walkable set before anything else runs.
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.ZipLine);
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.ZipLineElectrified);
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.WonkaDoorLocked);
        m_Locomotion.RemoveWalkableLayer(NavMeshLayers.WonkaDoorUnlocked);
        
        if (GetComponent<Talkable>() == null)
        {
            gameObject.AddComponent<Talkable>();
        }

        
        CorrectionErrorThreshold  =   40F;
        MovementSendThreshold     =   2F;
        // Binds the synced list to this instance under the ID registered in the static
        // constructor.
        m_SyncedCivAbilities.InitializeBehaviour(this, kListm_SyncedCivAbilities);
    }

    public static Vector3 FindRandomCivPos( ref GraphNode bestNode)
    {
        // Both lists are built together, so the null check on ms_Waypoints also covers
        // ms_WaypointsCivSpawn.
        if (ms_Waypoints == null)
        {
            CivilianAI.InitWayPoints();
            Debug.Log("civilian waypoints  " + ms_Waypoints.Count);
        }

        // With no spawn nodes this returns Vector3.zero and leaves bestNode as it was passed in.
        if (ms_WaypointsCivSpawn.Count == 0)
        {
            Debug.LogError(" no civilian graph nodes ");
            return Vector3.zero;
        }

        GraphNode n = null;
        List<GraphNode> options = new List<GraphNode>();
        int k = 0;
        while (options.Count == 0 && k++ < 100)
        {
            int j = Random.Range(0, ms_WaypointsCivSpawn.Count);
            n = ms_WaypointsCivSpawn[j];
        }
        bestNode = n;


        // Offsets within the node's radius on the XZ plane, e.g. radius 2 and circle point (0.5,
        // -0.25) give an offset of (1, 0, -0.5) before floor snapping.
        Vector2 randomCircle = Random.insideUnitCircle;
        Vector3 randomRadiusVec3 = new Vector3(randomCircle.x, 0F, randomCircle.y);
        Vector3 pos = n.transform.position + randomRadiusVec3 * n.m_Radius;

        GetFloorPos(ref pos);

        pos += Vector3.up * 0.1f;

        return pos;
    }

    void Start ()
    {
        m_DebugImportance = 4;

        m_Locomotion.m_MoveType = MoveType.WALK;

		// The debug importance and walk movement are set before base.Start runs.
		base.Start();

        if (ms_Waypoints == null)
           InitWayPoints(  );
	}

    public override void InitSpawnedEntity(int enemyDataUID, List<uint> patrolAreaIDs, int newSquadID)
    {
        // Ignores all three parameters and only notifies each IRespawnable on this GameObject with
        // false.
        IRespawnable[] listeners = GameObjectExtensions.GetInterfaces<IRespawnable>(transform.gameObject);
        foreach (IRespawnable l in listeners)
            l.Respawned(false);
    }

    public static Vector3 FindFleeWayPointInDirection(Vector3 _pos, Vector3 _dir, float _fallBackDelta)
    {
        // Picks the wander waypoint whose direction from _pos best matches _dir, ignoring
        // distance; the fallback point is returned only if no waypoint beats a dot of -1.
        // ms_Waypoints must already be built.
        float bestDot = -1f;
        Vector3 bestPos = _pos + _dir * _fallBackDelta;

        foreach (GraphNode n in ms_Waypoints)
        {
            if ((n.m_GraphTypes & GraphTypes.CivilianWander) != 0)
            {
                Vector3 dir = n.transform.position - _pos;
                dir.Normalize();
                float dot = Vector3.Dot(dir, _dir);
                if(dot>bestDot)
                {
                    bestDot = dot;
                    bestPos = n.transform.position;
                }
            }
        }

        return bestPos;
    }

    IEnumerator StartJobCR(JobAddOn j)
    {
		// NPCs can get in here at start up, so try several frames later
		// its not ideal but I think because menial jobs target searching causes a problem
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The timer is cleared again because two frames have passed since StartJob cleared it.
        j.m_NoWorkerTimer = 0;

        if( m_Stack != null )
        {
            m_Stack.Push(new StateDoJob(transform, j), null);
        }
        else
        {
            Debug.LogError(transform.name+" m_Stack is null for aientity, fail to add job ");
        }
    }

    /// <summary>
    /// Records the job and starts StartJobCR, which pushes the job state a couple of frames later.
    /// </summary>
    internal void StartJob(JobAddOn j)
    {
        // In sit-still debug mode no job is recorded and m_Job keeps its previous value.
        if (m_DEBUG_SitStill)
        {
            return;
        }

        j.m_NoWorkerTimer = 0;
        m_Job = j;
        StartCoroutine(StartJobCR(j));
    }

    protected static void InvokeSyncListm_SyncedCivAbilities(NetworkBehaviour obj, NetworkReader reader)
    {
        // List updates are applied only on an active client; anywhere else the message is logged
        // and dropped.
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_SyncedCivAbilities called on server.");
            return;
        }
        ((CivilianAI)obj).m_SyncedCivAbilities.HandleMsg(reader);
    }

	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		bool wroteSyncVar = base.OnSerialize (writer, forceAll);

		// A full write sends the whole ability list with no dirty mask, matching the initialState
		// branch of OnDeserialize.
		if (forceAll)
		{
            SyncListInt.WriteInstance(writer, m_SyncedCivAbilities);
			return true;
		}

        // The dirty mask is written exactly once whether or not the list bit is set, so the reader
        // can always read it; the list follows only when bit 1048576 is set.
        bool wroteDirtyBits = false;
        if ((syncVarDirtyBits & 1048576u) != 0u)
        {
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            SyncListInt.WriteInstance(writer, m_SyncedCivAbilities);
        }
        if (!wroteDirtyBits)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return wroteDirtyBits | wroteSyncVar;
    }

    public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);

        // Reads must mirror OnSerialize exactly: base data first, then either the whole list or a
        // mask followed by the list when its bit is set.
        if (initialState)
        {
            SyncListInt.ReadReference(reader, m_SyncedCivAbilities);
            return;
        }
        int dirtyBits = (int)reader.ReadPackedUInt32();
        if ((dirtyBits & 1048576) != 0)
        {
            SyncListInt.ReadReference(reader, m_SyncedCivAbilities);
        }
	}
}
