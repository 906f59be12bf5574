/*
 * Keeps the runtime registry of cover nodes: a lookup by ID, node lists keyed by group index, a
 * static spatial grid, and per-group links to other groups that answer which nearby free cover a
 * group leads to. Start builds the ID map and spatial grid from the serialized node list, starts
 * each node, and fills one queue of fake nodes per client, so most other calls depend on it having
 * run. A fake node is handed out with its client index packed into the low four flag bits, and it
 * is returned to that client's queue by reading those bits back. Nodes can also be regrouped
 * locally and sent out through an RPC, or added and removed in batches from server data. The debug
 * methods draw groups and links as gizmos or place pooled cubes near the camera.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Outgoing links from one group, stored at that group's index in m_GroupConnections; -1 in either
/// node ID means no such node.
/// </summary>
[System.Serializable]
public class CoverNodeGroupConnection
{
    public int m_OppositeNodeID;
    public int m_AdjacentNodeID;

    [SerializeField]
    public List<CoverNodeConnectionSerialize> m_Groups = new List<CoverNodeConnectionSerialize>();

    public CoverNodeGroupConnection()
    {
        m_OppositeNodeID = -1;
        m_AdjacentNodeID = -1;
    }

    /// <summary>
    /// Skips a group that is already linked, so each target group appears at most once and the
    /// first distance and path given for it are kept. The link runs one way only.
    /// </summary>
    public void AddConnection(int _other, float _dist, Vector3[] _path)
    {
        for (int i = 0; i < m_Groups.Count; i++)
        {
            if (m_Groups[i].m_OtherID == _other)
                return;
        }
        m_Groups.Add(new CoverNodeConnectionSerialize(_other, _dist, _path));
    }

}

public class CoverManager : MonoBehaviour {

    public bool m_HideCover;
    public bool m_DebugCoverConnection;
    public bool m_DebugCoverConnectionSaved = false;
    public bool m_DebugCoverShowIcons = false;
    public bool m_DebugCoverGroups = false;
    public bool m_DebugBreakable = false;
    [System.NonSerialized]
    [HideInInspector]
    public static SpatialGrid<CoverNode> m_Spatial;
    [SerializeField]
    private int m_CoverID = 0;
    public float m_BakeSize = 250;
    public int m_ShowConnectionsFor = -1;
    public int m_ShowCoverNodeID = -1;
    public int m_DebugThisGroupDuringConnections=-1;
    public float m_EdgeDist = 0.5f;
    public bool m_RemoveUnConnectedNodes = true;
    /// <summary>
    /// Group index to member nodes. This dictionary is filled at runtime, either through
    /// AddCoverNodeToGroup or from server batches.
    /// </summary>
    Dictionary<int, List<CoverNode>> m_Groups = new Dictionary<int,List<CoverNode>>();
    [SerializeField]
    public List<CoverNodeGroupConnection> m_GroupConnections = new List<CoverNodeGroupConnection>();
    [SerializeField]
    public List<CoverNode> m_CoverNodes = new List<CoverNode>();
    /// <summary>
    /// ID to node for every node created or loaded here, including the pooled fake nodes, which are
    /// not in m_CoverNodes.
    /// </summary>
    Dictionary<int, CoverNode> m_CoverNodeByID = new Dictionary<int, CoverNode>();

    /// <summary>
    /// One queue per client index, filled in Start.
    /// </summary>
    public Queue<CoverNode>[] m_FakeCoverNodesFree = new Queue<CoverNode>[(int)ServerClient.kNumClients];

    public float m_CoverConnectionDrawDistance = 50;

    public static CoverManager m_Inst;

    void Awake()
    {
        m_Inst = this;
    }

    public void AddNodesToSpatial()
    {
        // Clearing first drops IDs from an earlier call, so only the serialized nodes are mapped
        // after this.
        m_CoverNodeByID.Clear();
        m_Spatial = new SpatialGrid<CoverNode>(200,200,20.0f,new Vector3(1000,0,1000));
        if (m_CoverNodes.Count == 0)
        {
            Debug.LogError(" you have no cover nodes, try regening them");
        }
        foreach (CoverNode cn in m_CoverNodes)
        {
            m_Spatial.Add(cn);
            m_CoverNodeByID[cn.m_CoverID] = cn;

        }
    }

    public void Start()
    {
        // Also set here, so an instance whose Awake ran before another's still ends up as the
        // shared one at Start.
        if (m_Inst != this)
            m_Inst = this;

        // Runs before the node Start calls so that lookups by ID already work while nodes
        // initialise.
        AddNodesToSpatial();
        foreach (CoverNode cn in m_CoverNodes)
        {
            cn.Awake();
            cn.Start();        
        }

        for (int i = 0; i < m_GroupConnections.Count;i++)
        {
            if (m_Groups.ContainsKey(i) && m_Groups[i] != null && m_Groups[i].Count>0)
            {
                for (int t = 0;t<m_GroupConnections[i].m_Groups.Count;t++)
                {
                    if (!m_Groups.ContainsKey(m_GroupConnections[i].m_Groups[t].m_OtherID))
                    {
                    }
                }
            }
        }

        // Each client gets 20 fake nodes, and their IDs continue from m_CoverID. They are
        // registered by ID but not placed in the spatial grid or m_CoverNodes.
        for (int i = 0; i < (int)ServerClient.kNumClients; i++)
        {
            m_FakeCoverNodesFree[i] = new Queue<CoverNode>();
            for (int j = 0; j < 20; j++)
            {
                CoverNode cn = AllocCover();
                cn.m_CoverFlags |= (int)CoverFlags.FAKE;
                m_FakeCoverNodesFree[i].Enqueue(cn);
            }
        }

    }

    public CoverNode AllocFakeCover(int _client)
    {

        // An empty pool logs and returns null, so callers must handle null.
        if (m_FakeCoverNodesFree[_client].Count == 0)
        {
            Debug.LogError(" ran out of cover node for client " + _client);
            return null;
        }
        CoverNode cn = m_FakeCoverNodesFree[_client].Dequeue();
        // Clears the server flag and the low four bits, then stores the client index there. For
        // example, client 2 leaves flags & 15 equal to 2, which FreeFakeCover reads back. The
        // index must fit in 0 to 15.
        cn.m_CoverFlags &= ~((int)CoverFlags.COVER_FROMSERVER | 15);
        cn.m_CoverFlags |= (int)CoverFlags.COVER_FROMCLIENT;
        cn.m_CoverFlags |= _client;
        return cn;
    }

    /// <summary>
    /// Only nodes carrying FAKE may come back into a pool; anything else is logged and
    /// dropped.
    /// </summary>
    public void FreeFakeCover(CoverNode cn)
    {
        if ((cn.m_CoverFlags & (int)CoverFlags.FAKE) == 0 )
        {
            Debug.LogError(" trying to free a fake cover node that itsnt fake");
            return;
        }
        // The pool is chosen from the same low four bits that AllocFakeCover wrote.
        int client = cn.m_CoverFlags & 15;
        m_FakeCoverNodesFree[client].Enqueue(cn);
    }

    /// <summary>
    /// Gives each new node the current counter value and then advances it. With m_CoverID at 5, the
    /// node gets ID 5 and the next call gets 6.
    /// </summary>
    public CoverNode AllocCover()
    {
        CoverNode cn = new CoverNode();
        cn.m_CoverID = m_CoverID;
        m_CoverID++;
        m_CoverNodeByID[cn.m_CoverID] = cn;
        return cn;
    }

    /// <summary>
    /// An existing ID returns the node already registered under it, so repeated calls share one
    /// node. This path never touches m_CoverID.
    /// </summary>
    public  CoverNode AllocCoverWithID(int _id)
    {
        CoverNode cn;
        if (m_CoverNodeByID.TryGetValue(_id, out cn))
        {
            return cn;
        }else
        {
            cn = new CoverNode();
            cn.m_CoverID = _id;
            m_CoverNodeByID[_id] = cn;

            return cn;
        }        

    }

    public CoverNode GetCoverNode(int _id)
    {
        CoverNode cn = null;
        if (m_CoverNodeByID.TryGetValue(_id, out cn))
        {
            return cn;
        }
        return null;
    }

    /// <summary>
    /// Throws away the node list and restarts IDs at 1 before baking. The X and Z of the position
    /// are floored and the full width, twice m_BakeSize, is passed.
    /// </summary>
    public void BakeFull()
    {
        m_CoverNodes = new List<CoverNode>();
        m_CoverID = 1;
        Vector3 p = transform.position;
        p.x = Mathf.Floor(p.x);
        p.z = Mathf.Floor(p.z);
        CoverGen.Bake(p.x, p.z, m_BakeSize * 2.0f, m_CoverNodes,false,m_EdgeDist);
        Debug.LogError(" cover nodes: " + m_CoverNodes.Count +" group connections "+m_GroupConnections.Count);
        int count = 0;
        int totalPathLength = 0;
        // Adds up the number of links and the total path points over all groups, skipping null
        // entries.
        foreach (CoverNodeGroupConnection t in m_GroupConnections)
        {
            if (t != null && t.m_Groups!=null)
            {
                count += t.m_Groups.Count;
                foreach (CoverNodeConnectionSerialize s in t.m_Groups)
                {
                    if (s != null && s.m_Path != null)
                    {
                        totalPathLength += s.m_Path.Length;
                    }
                }
            }
        }
        Debug.LogError(" Cover group connections " + count+" total path len "+totalPathLength);
        // Integer division rounds down to whole K. For example, 500 nodes give 500 * 12 * 4 =
        // 24000 bytes, and 24000 / 1024 = 23.
        int nodeMemEstimate = (m_CoverNodes.Count * 12 * sizeof(int))/1024; // id and 6 * transform float per node .. ish - 2 coordinates per neigbour * float
        int groupMemEstimate = (m_GroupConnections.Count*3 * sizeof(int))/1024; // again 2 at least though likely 3 connections per group
        int pathMemEstimate = (count * 3) / 1024; // 2 coordinates per neighbour * float
        Debug.LogError(" cover node mem estimate " + nodeMemEstimate + "K cover node group estimate  " + groupMemEstimate + "K cover node group internals estimate  " + pathMemEstimate + "K");
    }

    public static CoverManager Get()
    {
        return m_Inst;
    }

    /// <summary>
    /// The first node for an index creates that group's list.
    /// </summary>
    public void AddCoverNodeToGroup(CoverNode _cn )
    {
        if (m_Groups.ContainsKey(_cn.m_GroupIndex))
        {
            m_Groups[_cn.m_GroupIndex].Add(_cn);
        }else{
            List<CoverNode> cnlist = new List<CoverNode>();
            m_Groups[_cn.m_GroupIndex] = cnlist;
            cnlist.Add(_cn);
        }
    }

    /// <summary>
    /// Does nothing when the node's group is unknown, even for the spatial removal. The ID map is
    /// not touched.
    /// </summary>
    public void Remove(CoverNode _cn,bool removeFromSpatial=false)
    {
        if (m_Groups.ContainsKey(_cn.m_GroupIndex))
        {
            m_Groups[_cn.m_GroupIndex].Remove(_cn);
            if (removeFromSpatial)
                m_Spatial.Remove(_cn, false);
        }        
    }

    /// <summary>
    /// Replaces all links with _count empty entries, so valid group indices for the link calls are
    /// 0 to _count - 1.
    /// </summary>
    public void AllocGroups(int _count)
    {
        m_GroupConnections = new List<CoverNodeGroupConnection>();
        for (int i = 0; i < _count; i++)
            m_GroupConnections.Add(new CoverNodeGroupConnection());
    }

    public void AddGroupConnection(int _groupA, int _groupB, float _distance, Vector3[] _path)
    {
        m_GroupConnections[_groupA].AddConnection(_groupB, _distance,_path);
    }

    List<CoverNodeConnectionSerialize> GetGroupConnections(int _group)
    {
        return m_GroupConnections[_group].m_Groups;
    }

    public List<CoverNodeConnection> GetConnected(int _group,Vector3 _pos,float _maxDist,bool _allSiblings = false,bool _addOpposite = false)
    {
        List<CoverNodeConnection> l = new List<CoverNodeConnection>();
        // Only the upper bound is checked here. An out-of-range index returns an empty list after
        // logging.
        if (_group >= m_GroupConnections.Count)
        {
            Debug.LogError(" request coverGroup out of range "+_group +" / "+m_GroupConnections.Count);
            return l;
        }
        foreach (CoverNodeConnectionSerialize t in m_GroupConnections[_group].m_Groups)
        {
            List<CoverNode> group = GetGroup(t.m_OtherID);
            foreach (CoverNode cn in group)
            {
                // Only free, valid nodes within _maxDist count. For example, with _maxDist 10, a
                // node 12 away is skipped. Without _allSiblings, at most one node per linked group
                // is added, and it uses the group link's nav distance.
                if (cn.m_InUse == null && cn.m_Valid)
                {

                    if ((_pos - cn.transform.position).magnitude < _maxDist)
                    {
                        l.Add(new CoverNodeConnection(cn, t.m_NavDist));
                        if (!_allSiblings)
                            break;
                    }
                }
            }
        }
        // The opposite and adjacent nodes are added with a fixed distance of 8, with no check on
        // use, validity or range.
        if (_addOpposite)
        {
            if (m_GroupConnections[_group].m_OppositeNodeID >= 0)
            {
                CoverNode cn = CoverManager.Get().GetCoverNode(m_GroupConnections[_group].m_OppositeNodeID);
                l.Add(new CoverNodeConnection(cn, 8));
            }
            if (m_GroupConnections[_group].m_AdjacentNodeID >= 0)
            {
                CoverNode cn = CoverManager.Get().GetCoverNode(m_GroupConnections[_group].m_AdjacentNodeID);
                l.Add(new CoverNodeConnection(cn, 8));
            }
        }
        return l;
    }

    /// <summary>
    /// Takes the first node of each linked group whatever its state. An empty linked group adds
    /// nothing.
    /// </summary>
    public List<CoverNodeConnection> GetConnectedAll(int _group)
    {
        List<CoverNodeConnection> l = new List<CoverNodeConnection>();
       
        foreach (CoverNodeConnectionSerialize t in m_GroupConnections[_group].m_Groups)
        {
            List<CoverNode> group = GetGroup(t.m_OtherID);
            foreach (CoverNode cn in group)
            {
                l.Add(new CoverNodeConnection(cn, t.m_NavDist));
                break;
            }
        }
        return l;
    }

    /// <summary>
    /// Returns the stored list itself, so changes to it change the group. An unknown index gets a
    /// new empty list that is not stored.
    /// </summary>
    public List<CoverNode> GetGroup(int _group)
    {
        if (m_Groups.ContainsKey(_group))
            return m_Groups[_group];

        return new List<CoverNode>();
    }

    public List<CoverNode> GetGroup(CoverNode node)
    {
        List<CoverNode> grp = GetGroup(node.m_GroupIndex);

        // If the group has no members, the node is added to the returned list. When the index
        // exists with an empty stored list, that stored list gains the node.
        if (grp.Count == 0)
        {
            grp.Add(node);
        }
        return grp;
    }

    /// <summary>
    /// IDs and transforms are parallel arrays, so _trans must be at least as long as _firstIndex.
    /// The whole group list is replaced by this batch rather than merged.
    /// </summary>
    internal void AddCoverNodesFromServer(int[] _firstIndex, int _groupIndex, FakeTransform[] _trans)
    {
        List<CoverNode> list = new List<CoverNode>(_firstIndex.Length);

        for(int i=0;i<_firstIndex.Length;i++)
        {
            // Reuses the node when its ID is already known, otherwise creates one with that ID.
            CoverNode cn = AllocCoverWithID(_firstIndex[i]);
            cn.transform = _trans[i];
            cn.m_GroupIndex = _groupIndex;
            m_Spatial.Add(cn);
            list.Add(cn);
        }
        if (m_Groups.ContainsKey(_groupIndex))
        {
            m_Groups[_groupIndex] = list;
        }else
        {
            m_Groups.Add(_groupIndex, list);
        }
    }

    internal void RemoveCoverNodesFromServer(int[] _firstIndex)
    {
        // IDs with no registered node are skipped. A found node is taken out of its group, the
        // spatial grid and the ID map.
        for (int i = 0; i < _firstIndex.Length; i++)
        {
            CoverNode cn;
            if (m_CoverNodeByID.TryGetValue(_firstIndex[i], out cn))
            {
                m_Groups[cn.m_GroupIndex].Remove(cn);
                m_Spatial.Remove(cn, false);
                m_CoverNodeByID.Remove(_firstIndex[i]);
            }
        }
    }

    public void GroupNodes(List<CoverNode> _coverNodes)
    {
        // Needs at least one existing group, since Max throws on an empty key set. For example,
        // keys 0, 3 and 7 give a new group 8.
        int availableGroupNumber = m_Groups.Keys.Max()+1;//// we know this wont be used due to how we do this , its probaly not great form but w/e
        m_Groups.Add(availableGroupNumber, _coverNodes);
        int[] firstIndex = new int[_coverNodes.Count];
        FakeTransform[] translations = new FakeTransform[_coverNodes.Count];

        // Moves every node to the new group and collects its ID and transform in the same order as
        // AddCoverNodesFromServer reads them.
        for (int i=0;i<_coverNodes.Count;i++)
        {
            CoverNode cn = _coverNodes[i];
            cn.m_GroupIndex = availableGroupNumber;
            firstIndex[i] = cn.m_CoverID;
            translations[i] = cn.transform;
        }

        Manager.GetInputControl().m_Client.CallRpcCreateNewCoverNode(firstIndex, availableGroupNumber, translations);

    }

    public void AddConnection(int _groupA, int _groupB)
    {

    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;

        // The cube's corner sits at the transform's X and Z and it spans 2 * m_BakeSize on each
        // side. For example, a bake size of 250 shows a 500 by 500 square.
        Gizmos.DrawWireCube(transform.position + new Vector3(m_BakeSize, 1, m_BakeSize), new Vector3(m_BakeSize * 2, 1, m_BakeSize * 2));


        if (!m_HideCover)
        {
        }
    }
    static List<Transform> m_DebugCubes = new List<Transform>();
    static bool m_DebugCoverToggle = false;
    /// <summary>
    /// Semicolon toggles the view. While it is on, every node within 40 units of the camera gets a
    /// cube half a unit above it.
    /// </summary>
    public static void DebugInGame()
    {
        if (Input.GetKeyDown(KeyCode.Semicolon))
        {
            m_DebugCoverToggle = !m_DebugCoverToggle;
        }
        if (!m_DebugCoverToggle)
            return;

        Vector3 cp = Manager.GetCamera().transform.position;
        CoverManager cm = CoverManager.Get();
        int count = 0;
        foreach (CoverNode cn in cm.m_CoverNodes)
        {
            float d = (cp - cn.transform.position).magnitude;
            if (d < 40.0f)
            {
                // The cube list only grows, one instance per index. Cubes are reused across frames
                // instead of being created each time.
                if (m_DebugCubes.Count < count + 1)
                {
                    m_DebugCubes.Add(((Transform)(MonoBehaviour.Instantiate(AIWorld.Get().m_CoverDebug))).transform);
                }
                
                m_DebugCubes[count].transform.position = cn.transform.position + (Vector3.up * 0.5f);
                m_DebugCubes[count].gameObject.SetActive(true);
                count++;
            }
        }
        // Hides the leftover cubes beyond this frame's count, so nodes that move out of range stop
        // showing.
        for (; count < m_DebugCubes.Count; count++)
        {
            m_DebugCubes[count].gameObject.SetActive(false);
        }
    }
   
    void DrawGroupMembers(int i)
    {
        if (m_Groups.ContainsKey(i) && m_Groups[i] != null && m_Groups[i].Count > 0)
        {
            CoverNode start = m_Groups[i][0];        
            float d = ((Camera.current.GetComponent<Camera>()).transform.position - start.transform.position).magnitude;
            if (d > m_CoverConnectionDrawDistance)
                return;

            // Seeding by group index outside play mode gives each group the same colour on every
            // redraw.
            if (!Application.isPlaying)
                UnityEngine.Random.seed = i;

            Color c = new Color(UnityEngine.Random.Range(0, 1.0f), UnityEngine.Random.Range(0, 1.0f), UnityEngine.Random.Range(0, 1.0f));        


            // Draws a line from the first member to each other member, starting at 1 so the first
            // member isn't linked to itself.
            for (int q = 1; q < m_Groups[i].Count; q++)
            {
                CoverNode end = m_Groups[i][q];
          
                VelleZo.DrawGizmoLine(start.transform.position + (Vector3.up), end.transform.position + (Vector3.left * 0.1f)+Vector3.up, c,DebugLineType.Cover);
            }
            
        }
    }
    /// <summary>
    /// Scans every member linearly. It returns null when the group is unknown or empty.
    /// </summary>
    public static CoverNode GetNodeNearestToGroup(Vector3 _pos, int _group)
    {
        List<CoverNode> n = CoverManager.Get().GetGroup(_group);
        float d = float.MaxValue;
        CoverNode cn = null; 
        foreach (CoverNode c in n)
        {
            float d2 = (c.transform.position - _pos).magnitude;
            if (d2 < d)
            {
                d = d2;
                cn = c;
            }
        }

        return cn;
    }

    void DrawGroupConnections(int i)
    {
        CoverNodeGroupConnection cgc = m_GroupConnections[i];
        // A single-member group only gets the distance check and draws nothing.
        if (m_Groups.ContainsKey(i) && m_Groups[i] != null && m_Groups[i].Count ==1)
        {
            CoverNode c = m_Groups[i][0];
            float d = ((Camera.current.GetComponent<Camera>()).transform.position - c.transform.position).magnitude;
            if (d > m_CoverConnectionDrawDistance)
                return;
        }else if (m_Groups.ContainsKey(i) && m_Groups[i] != null && m_Groups[i].Count > 0)
        {
            CoverNode start = m_Groups[i][0];
        
            float d = ((Camera.current.GetComponent<Camera>()).transform.position - start.transform.position).magnitude;
            if (d > m_CoverConnectionDrawDistance)
                return;


            if (!Application.isPlaying)
                UnityEngine.Random.seed = i;

            Color c2 = new Color(UnityEngine.Random.Range(0, 1.0f), UnityEngine.Random.Range(0, 1.0f), UnityEngine.Random.Range(0, 1.0f));
            for (int q = 0; q < cgc.m_Groups.Count; q++)
            {
                CoverNodeConnectionSerialize cnc = cgc.m_Groups[q];
                // The opposite link is drawn in white and the adjacent link in yellow, from the
                // group's first node, for each link entry.
                if (cgc.m_OppositeNodeID != -1)
                {
                    CoverNode opp = CoverManager.Get().GetCoverNode(cgc.m_OppositeNodeID);
                    if (opp != null)
                    {
                        VelleZo.DrawGizmoLine(start.transform.position , opp.transform.position , Color.white, DebugLineType.Cover);
                    }
                }
                if (cgc.m_AdjacentNodeID != -1)
                {
                    CoverNode opp = CoverManager.Get().GetCoverNode(cgc.m_AdjacentNodeID);
                    if (opp != null)
                    {
                        VelleZo.DrawGizmoLine(start.transform.position , opp.transform.position, Color.yellow, DebugLineType.Cover);
                    }
                }
                // A link is drawn to the first node of the target group, offset up by one unit.
                if (m_Groups.ContainsKey(cnc.m_OtherID) && m_Groups[cnc.m_OtherID] != null && m_Groups[cnc.m_OtherID].Count > 0)
                {
                  
                    CoverNode end = m_Groups[cnc.m_OtherID][0];
                    float d2 = (start.transform.position - end.transform.position).magnitude;
                    if (d2 < 50)
                    {
                        VelleZo.DrawGizmoLine(start.transform.position + (Vector3.up), end.transform.position + (Vector3.left * 0.1f)+Vector3.up, c2,DebugLineType.Cover);
                    }
                    else
                    {
                        VelleZo.DrawGizmoLine(start.transform.position + (Vector3.up), end.transform.position + (Vector3.left * 0.1f) + Vector3.up, c2, DebugLineType.Cover);
                    }
                }
            }
        }
    }
    void Update()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            // Indexes queues 0 to 3 directly, so this needs at least four clients and needs Start
            // to have filled the queues.
            VelleZo.ScreenLog("Cover", " free fake nodes 0 client " + m_FakeCoverNodesFree[0].Count);
            VelleZo.ScreenLog("Cover", " free fake nodes 1 client " + m_FakeCoverNodesFree[1].Count);
            VelleZo.ScreenLog("Cover", " free fake nodes 2 client " + m_FakeCoverNodesFree[2].Count);
            VelleZo.ScreenLog("Cover", " free fake nodes 3 client " + m_FakeCoverNodesFree[3].Count);
        }
    }

    /// <summary>
    /// Only the group lists are cleared. Links, the ID map and the spatial grid remain.
    /// </summary>
    internal void ClearGroups()
    {
        m_Groups.Clear();
    }
}
