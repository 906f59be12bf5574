/*
 * Represents one waypoint of a directed navigation graph laid over the level, and holds the static
 * searches that run over those waypoints. Each node keeps its outgoing links in m_Next, plus type
 * flags and tile security that it reads from TileMap in Awake. Awake also files the node in the
 * shared m_NodeBySecureID lookup, and OnDestroy removes it again. NextNode picks an AI entity's
 * next waypoint by weighted chance, and re-routes through Navigate when the current tile ID is not
 * permitted. SearchNodes and Navigate are best-first searches that keep their bookkeeping in
 * per-node fields stamped with a shared counter, and FindTeleportPos uses circle geometry to find
 * a point on a bubble's edge near the graph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awake also runs in the editor, so nodes register in m_NodeBySecureID and query TileMap outside
/// play mode too.
/// </summary>
[ExecuteInEditMode]
public class GraphNode : MonoBehaviour, IPosition, IScore
{
    /// <summary>
    /// Outgoing links only: a link from A to B does not imply one from B to A. Entries can be null
    /// or destroyed; NextNode logs them, the searches skip them and Cleanup removes them.
    /// </summary>
    public List<GraphNode> m_Next = new List<GraphNode>();

    /// <summary>
    /// Bit flags. A neighbour is accepted by NextNode when it shares at least one flag with the
    /// requested types. Awake overwrites this from the tile's security.
    /// </summary>
    [EnumFlags]
    [HideInInspector]
    public GraphTypes m_GraphTypes;

    /// <summary>
    /// Radius around the node, used by GetRandomPos to scatter positions and by
    /// CircleIntersectsCircle as the node's circle.
    /// </summary>
    public float m_Radius = 2.0f;

    /// <summary>
    /// Set by CheckForFloor and reset to true in Awake. NextNode and SearchNodes skip neighbours
    /// marked false; Navigate does not test it.
    /// </summary>
    public bool m_IsOnValidGround = true;

    /// <summary>
    /// Read from TileMap in Awake. In NextNode it decides whether a neighbour passes when an empty
    /// ID list is given.
    /// </summary>
    [HideInInspector]
    public bool m_IsSecure;
    /// <summary>
    /// Tile ID read in Awake. It is the key into m_NodeBySecureID and the value SecureIDIsValid
    /// matches.
    /// </summary>
    private ushort m_SecureID;

    public UID m_UID;

    public Transform m_Door;
    /// <summary>
    /// Holds the ms_searchIndex value of the last search that reached this node, so values left by
    /// older searches are treated as unvisited without any reset. SearchNodes and Navigate share
    /// these fields, so one search must not be started from inside another's callbacks.
    /// </summary>
    private int m_SearchID;
    /// <summary>
    /// Cost from the search start along the best route found so far.
    /// </summary>
    private float m_DistTraveled;
    /// <summary>
    /// Straight-line distance to Navigate's destination. SearchNodes sets it to zero, so there the
    /// score is the travelled cost alone.
    /// </summary>
    private float m_DistToTarget;
    public float m_TimeLastChecked;
    /// <summary>
    /// Predecessor on the best route found by Navigate, followed backwards to build the returned
    /// path.
    /// </summary>
    private GraphNode m_PreviousNav;

    private static bool ms_RecursiveCheck = false;
    /// <summary>
    /// Created on the first FindNearestNonSecureNode call and reused after that.
    /// </summary>
    private static GraphNode.FoundCriteria ms_NotSecureCriteria;

    /// <summary>
    /// Maps a tile ID to the live nodes on that tile. Lists stay in the map after they empty, so a
    /// present key does not mean any node remains.
    /// </summary>
    public static Dictionary<int, List<GraphNode>> m_NodeBySecureID = new Dictionary<int, List<GraphNode>>();

    /// <summary>
    /// Increased at the start of every search and stamped into m_SearchID of each node the search
    /// reaches.
    /// </summary>
    private static int ms_searchIndex = 13;
    /// <summary>
    /// Scratch lists shared by every NextNode call and cleared at its start. At the same index they
    /// hold a candidate neighbour and the running total of weights up to it.
    /// </summary>
    private static List<GraphNode> ms_ValidGN = new List<GraphNode>();
    private static List<float> ms_NextGNProbs = new List<float>();

    /// <summary>
    /// Predicate used both to accept a result and to restrict which nodes a search may enter.
    /// </summary>
    public delegate bool FoundCriteria(GraphNode _gn);
    /// <summary>
    /// Returns the cost of stepping from _gnPrevious to _gn; when given, SearchNodes uses it
    /// instead of the straight distance.
    /// </summary>
    public delegate float ScaleDistance(GraphNode _gn, GraphNode _gnPrevious);

    /// <summary>
    /// Sum of travelled cost and straight-line estimate, using the fields the last search wrote on
    /// this node.
    /// </summary>
    public float GetScore()
    {
        return m_DistTraveled + m_DistToTarget;
    }

    public bool m_Dead => m_UID.m_Dead;

    public GroupID m_Group => m_UID.m_Group;

    public Vector3 GetPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Squared distance, so callers compare it against squared ranges.
    /// </summary>
    public float SqrDistToPoint(ref Vector3 _point)
    {
        Vector3 v = _point - GetPos();
        return v.sqrMagnitude;
    }

    /// <summary>
    /// An empty list matches nothing and returns false. A non-empty list returns true only if
    /// m_SecureID appears in it.
    /// </summary>
    public bool SecureIDIsValid(List<uint> secureIDs)
    {
        // if we fail to supply a list then they allow all
        if (secureIDs != null)
        {
            for (int i = 0; i < secureIDs.Count; i++)
            {
                if (secureIDs[i].Equals(m_SecureID))
                    return true;
            }

            return false;
        }
        return true;
    }

    /// <summary>
    /// First, if a non-empty secureIDs list excludes this node's tile, it navigates toward the
    /// nearest permitted node and returns the first hop. retNavPath is assigned only on that
    /// branch. If that re-route fails, it falls through to the normal choice among m_Next, weighted
    /// toward keeping the heading from _prev. It returns _prev when no neighbour qualifies.
    /// </summary>
    public GraphNode NextNode(GraphNode _prev, GraphTypes _types, bool ignoreSecure, List<uint> secureIDs, ref List<GraphNode> retNavPath, AIEntity _debug = null)
    {
        // if I am not in my secure ID anymore then navigate me to one
        if (ignoreSecure == false && secureIDs != null && secureIDs.Count > 0 && SecureIDIsValid(secureIDs) == false)
        {
            // Nearest node by straight distance among all nodes whose tile ID is in the list.
            GraphNode secureGraph = FindNearestGraphNodeWIthSecureID(secureIDs, transform.position);
            if (secureGraph != null)
            {
                if (DebugOptions.ms_DebugEnabled == true && _debug != null)
                {
                    _debug.Log(" Current Graphnode  " + Utils.fullname(transform) + " fails security check, find a secure node we can use found: " + Utils.fullname(secureGraph.transform));
                }
                // Navigate leaves out this node, so element 0 is the first hop toward the
                // permitted area.
                retNavPath = Navigate(this, secureGraph);

                if (retNavPath != null)
                {
                    if (retNavPath.Count == 0)
                    {
                        if (DebugOptions.ms_DebugEnabled == true)
                        {
                            Debug.LogError(" zero length path returned nav from " + name + " to " + secureGraph.name + "secureIDvalid " + SecureIDIsValid(secureIDs));
                        }
                        retNavPath = Navigate(this, secureGraph);
                        retNavPath = null;
                    }
                    else
                    {
                        return retNavPath[0];
                    }
                }

                if (DebugOptions.ms_DebugEnabled == true)
                {
                    Debug.LogError(" we failed to find a graph node nav path id " + secureIDs[0] + " from " + this + " to " + secureGraph, secureGraph.gameObject);
                }
            }
            else if (DebugOptions.ms_DebugEnabled == true)
            {
                string s = string.Empty;
                foreach (uint id in secureIDs)
                {
                    s += "," + id;
                }
                Debug.LogError(" we failed to find a single graph node with secure ID I can use " + s + " while at " + this, gameObject);
                if (DebugOptions.ms_DebugEnabled == true && _debug != null)
                {
                    _debug.Log(" we failed to find a single graph node with secure ID I can use " + s + " while at " + this);
                }
            }
        }

        ms_ValidGN.Clear();
        ms_NextGNProbs.Clear();
        float totalProb = 0.0f;
        // Nulls are logged and skipped before the full test, so gn is never null inside it.
        foreach (GraphNode gn in m_Next)
        {
            if (gn == null)
            {
                Debug.LogError(name + " has a null next node in its list pos " + transform.position, gameObject);
                continue;
            }

            // Precedence groups the security test as: ignoreSecure, or (no IDs and neighbour not
            // secure), or SecureIDIsValid. With secureIDs null every neighbour passes, because
            // SecureIDIsValid(null) is true. With an empty list only non-secure neighbours pass.
            // The previous node is always excluded here.
            if (gn.m_IsOnValidGround == true && gn != _prev && gn != null && ((gn.m_GraphTypes & _types) != GraphTypes.Empty) && (ignoreSecure == true || ((secureIDs == null || secureIDs.Count == 0) && gn.m_IsSecure == false || gn.SecureIDIsValid(secureIDs))))
            {
                if (DebugOptions.ms_DebugEnabled == true)
                {
                    VelleZo.DrawLineP(transform.position + Vector3.up, gn.transform.position + Vector3.up, Color.green, DebugLineType.StatePatrol, 2f);
                }

                // The weight is the cosine of the turn angle mapped from -1..1 to 0..1. Straight
                // on gives 1, a right angle gives 0.5, and going back along the incoming direction
                // gives 0.
                float prob = 1f;
                if (_prev != null)
                {
                    Vector3 v = transform.position - _prev.transform.position;
                    v.Normalize();
                    Vector3 v2 = gn.transform.position - transform.position;
                    v2.Normalize();
                    prob = Vector3.Dot(v, v2);
                    prob = (prob + 1f) * 0.5f;
                }
                
                // Running totals form adjacent ranges. For example, weights 1 and 0.5 store 1 and
                // 1.5 with totalProb 1.5, so a pick of 1.2 selects the second neighbour.
                totalProb += prob;
                ms_NextGNProbs.Add(totalProb);
                ms_ValidGN.Add(gn);
            }
            else if (DebugOptions.ms_DebugEnabled == true) //if all of the above were're not valid then we need to debug that              
            {
                // Only reached with debugging on. The rejected link is drawn red for bad ground,
                // yellow for no shared type and magenta for a security mismatch.
                if (gn.m_IsOnValidGround == false)
                {
                    if (DebugOptions.ms_DebugEnabled == true && _debug != null)
                    {
                        _debug.Log(" graphnode ignored " + Utils.fullname(gn.transform) + " !gn.m_IsOnValidGround ");
                    }
                    VelleZo.DrawLineP(transform.position + Vector3.up * (1 + UnityEngine.Random.value * 0.1f), gn.transform.position + Vector3.up, Color.red, DebugLineType.StatePatrol, 2f);
                }
                else if ((gn.m_GraphTypes & _types) == 0)
                {
                    if (DebugOptions.ms_DebugEnabled == true && _debug != null)
                    {
                        _debug.Log(" graphnode ignored " + Utils.fullname(gn.transform) + " ( gn.m_GraphTypes & _types ) == 0  " + gn.m_GraphTypes + " types " + _types);
                    }
                    VelleZo.DrawLineP(transform.position + Vector3.up * (1 + UnityEngine.Random.value * 0.1f), gn.transform.position + Vector3.up, Color.yellow, DebugLineType.StatePatrol, 2f);
                }
                else if (ignoreSecure == false && secureIDs != null)
                {
                    string s = string.Empty;
                    foreach (uint id in secureIDs)
                    {
                        s += "," + id;
                    }

                    if (gn.m_IsSecure == false && gn.SecureIDIsValid(secureIDs) == false)
                    {
                        if (DebugOptions.ms_DebugEnabled == true && _debug != null)
                        {
                            _debug.Log(" graphnode ignored " + Utils.fullname(gn.transform) + " gn.SecureIDIsValid() secureIDs: " + s + " GraphNode secureID: " + gn.m_SecureID);
                        }
                        VelleZo.DrawLineP(transform.position + Vector3.up * (1 + UnityEngine.Random.value * 0.1f), gn.transform.position + Vector3.up, Color.magenta, DebugLineType.StatePatrol, 2f);
                    }
                }
            }
        }

        // if this happens we can't navigate anywhere
        if (ms_ValidGN.Count == 0)
        {
            // The full dump only happens when there is no previous node. Returning _prev sends the
            // agent back the way it came, or yields null if it had none.
            if (_prev == null && DebugOptions.ms_DebugEnabled == true)
            {
                Debug.LogError(" failed to find a next node " + this + " prev: " + _prev + " of types " + _types, gameObject);
                if (secureIDs != null)
                {
                    foreach (uint id in secureIDs)
                    {
                        Debug.LogError(" allowed secure ID's " + id);
                    }
                }

                foreach (GraphNode gn in m_Next)
                {
                    if (gn != null)
                    {
                        Debug.LogError(" considered " + gn + " types " + gn.m_GraphTypes + " ground: " + gn.m_IsOnValidGround + " _types " + _types + " ignoreSecure " + ignoreSecure + " gn.m_IsSecure " + gn.m_IsSecure, gn.gameObject);
                        if ((secureIDs == null && gn.m_IsSecure == false) || gn.SecureIDIsValid(secureIDs) == true)
                        {
                            Debug.LogError(" passed security check" + gn + " types " + gn.m_GraphTypes + " security " + gn.m_SecureID, gameObject);
                        }
                        else
                        {
                            Debug.LogError(" failed due to Secure ID not matching" + gn + " types " + gn.m_GraphTypes + " security " + gn.m_SecureID, gameObject);
                        }
                    }
                }

                Debug.LogError(" failed to find a next node " + this + " prev: " + _prev, gameObject);
            }
            return _prev;
        }
        
        // With no previous node there is no heading, so every candidate is equally likely.
        if (_prev == null)
        {
            int index = UnityEngine.Random.Range(0, ms_ValidGN.Count);
            return ms_ValidGN[index];
        }
        // Selects the first candidate whose running total reaches the random value. A zero-weight
        // candidate shares its boundary with the one before it.
        float pick = UnityEngine.Random.Range(0f, totalProb);
        for (int i = 0; i < ms_ValidGN.Count; i++)
        {
            if (ms_NextGNProbs[i] >= pick)
            {
                return ms_ValidGN[i];
            }
        }
        // Reached only if pick lies above the last running total.
        return _prev;
    }

    /// <summary>
    /// Scans every GraphNode in the loaded scenes and marks whether ground lies under it.
    /// </summary>
    public static void CheckForFloor()
    {
        GraphNode[] array = GameObject.FindObjectsOfType<GraphNode>();
        // Combines the two layers into one bitmask, with one bit per layer index.
        int layerMask = (1 << LayerMaskSafe.NameToLayer("Ground") | 1 << LayerMaskSafe.NameToLayer("GroundScenery"));
        RaycastHit raycastHit;
        foreach (GraphNode graphNode in array)
        {
            // A 0.3-radius sphere is swept down from 100 units above the node for 200 units, so
            // ground up to 100 units above or below the node counts.
            graphNode.m_IsOnValidGround = UnityEngine.Physics.SphereCast(graphNode.transform.position + Vector3.up * 100f, 0.3f, Vector3.down, out raycastHit, 200f, layerMask);
        }
    }

    /// <summary>
    /// Replaces all flags rather than adding to them; Awake sets them again from the tile.
    /// </summary>
    public void Init(GraphTypes _types)
    {
        m_GraphTypes = _types;
    }

    /// <summary>
    /// Registers a UID in the GraphNodes group, which FindTeleportPos queries through
    /// AIWorld.FindGroup. It then reads security from the tile under the node, derives the type
    /// flags and files the node in m_NodeBySecureID.
    /// </summary>
    public void Awake()
    {
        m_UID = UID.AttachUID(transform, GroupID.GraphNodes);

        m_IsOnValidGround = true;

        m_IsSecure = TileMap.Get().IsTileSecure(transform.position);
        m_SecureID = TileMap.Get().GetTileID(transform.position);
        if (name == "GraphNode10")
        {
            m_IsSecure = TileMap.Get().IsTileSecure(transform.position);
            m_SecureID = TileMap.Get().GetTileID(transform.position);
        }

        m_GraphTypes = GraphTypes.Empty;
        // Non-secure nodes get the CivilianWander type and secure nodes the Security type. Every node
        // also gets PatrolPoints.
        m_GraphTypes = (m_IsSecure ? m_GraphTypes : (m_GraphTypes | GraphTypes.CivilianWander));
        m_GraphTypes = (!m_IsSecure ? m_GraphTypes : (m_GraphTypes | GraphTypes.Security));
        m_GraphTypes |= GraphTypes.PatrolPoints;

        // insert into our member lists
        if (!m_NodeBySecureID.ContainsKey(m_SecureID))
            m_NodeBySecureID.Add(m_SecureID, new List<GraphNode>());
        // The lookup is static and shared by every node. Nodes add themselves here and remove
        // themselves on destroy.
        m_NodeBySecureID[m_SecureID].Add(this);
    }

    void Start()
    {
    }

    /// <summary>
    /// Adds a one-way link and keeps m_Next free of duplicates.
    /// </summary>
    public void AddNext(GraphNode next)
    {
        if (!m_Next.Contains(next))
        {
            m_Next.Add(next);
        }
    }

    /// <summary>
    /// Removes this node from the m_Next of each node it links to. Only neighbours in its own
    /// m_Next are visited, so a one-way link pointing here from elsewhere stays, and this node's
    /// own list is kept.
    /// </summary>
    public void deleteNodeAndPatch()
    {
        foreach (GraphNode gn in m_Next)
        {
            if (gn != null && gn.m_Next != null)
            {
                gn.m_Next.Remove(this);
            }
        }
    }

    /// <summary>
    /// Performs the same unlinking as deleteNodeAndPatch.
    /// </summary>
    public void deleteLinks()
    {
        foreach (GraphNode gn in m_Next)
        {
            if (gn != null && gn.m_Next != null)
            {
                gn.m_Next.Remove(this);
            }
        }
    }

    /// <summary>
    /// Tests outgoing links only.
    /// </summary>
    public bool IsConnectedTo(GraphNode wp)
    {
        return m_Next.Contains(wp);
    }

    /// <summary>
    /// Unlinks the node and removes it from its tile's list in m_NodeBySecureID.
    /// </summary>
    public void OnDestroy()
    {
        deleteNodeAndPatch();        
        List<GraphNode> secureNodes;
        if (m_NodeBySecureID.TryGetValue(m_SecureID, out secureNodes))
            secureNodes.Remove(this);
    }

    /// <summary>
    /// Expands nodes from _start by travelled cost (or _searchScaleDist) and collects nodes that
    /// satisfy _fcCallback, stopping once _count are found. It returns fewer, possibly none, when
    /// the search runs out. Only nodes whose cost lies strictly between _minDist and _maxDist are
    /// queued.
    /// </summary>
    public static List<GraphNode> SearchNodes(GraphNode _start, float _minDist, float _maxDist, FoundCriteria _fcCallback, int _count, FoundCriteria _searchCriteriaCallback = null, ScaleDistance _searchScaleDist = null)
    {
        List<GraphNode> list = new List<GraphNode>();
        // New generation: every node's m_SearchID now differs from the counter, so all nodes read
        // as unvisited.
        ms_searchIndex++;
        BinaryHeapM<GraphNode> heap = new BinaryHeapM<GraphNode>(50);
        heap.Clear();
        GraphNode graphNode = _start;
        graphNode.m_SearchID = ms_searchIndex;
        graphNode.m_DistTraveled = 0f;
        graphNode.m_DistToTarget = 0f;
        int watchdog = 0;
        // The watchdog caps the loop at 10000 passes.
        while (graphNode != null && watchdog++ < 10000)
        {
            // The start node is tested too, at cost 0. The early return needs list.Count to equal
            // _count exactly, so a _count of zero or less never returns early.
            if (_fcCallback(graphNode))
            {
                list.Add(graphNode);
                if (list.Count == _count)
                {
                    return list;
                }
            }
            foreach (GraphNode gn in graphNode.m_Next)
            {
                // Rejected neighbours are neither costed nor queued, so the search never passes
                // through them.
                if (gn == null || !gn.m_IsOnValidGround || (_searchCriteriaCallback != null && !_searchCriteriaCallback(gn)))
                {
                    continue;
                }

                float num = 0f;
                if (_searchScaleDist != null)
                {
                    num = _searchScaleDist(gn, graphNode);
                }
                else
                {
                    num = (gn.transform.position - graphNode.transform.position).magnitude;
                }
                float num2 = graphNode.m_DistTraveled + num;

                // A neighbour is updated when it is new to this search or reached more cheaply. It
                // is queued again each time, so it can sit in the heap more than once.
                if (gn.m_SearchID != ms_searchIndex || gn.m_DistTraveled > num2)
                {
                    gn.m_DistTraveled = num2;
                    gn.m_DistToTarget = 0f;
                    gn.m_SearchID = ms_searchIndex;
                    // The cost is still recorded when out of range, but the node is not queued. So
                    // nothing past _maxDist is expanded, and with _minDist above zero the nodes
                    // nearer than that are never expanded either.
                    if (num2 < _maxDist && num2 > _minDist)
                    {
                        heap.Add(gn);
                    }
                }
            }
            if (heap.numberOfItems <= 1)
            {
                graphNode = null;
                continue;
            }
            graphNode = heap.Remove();
        }
        // Logs when more than 5000 passes were used.
        if (watchdog > 5000)
        {
            Debug.LogError("infinite loop");
        }
        return list;
    }

    /// <summary>
    /// Returns null when either end is null or no route is found within 1000 expansions. When start
    /// equals destination it returns a one-item list holding start. Otherwise it returns the route
    /// without _start, from the first hop up to and including _destNode.
    /// </summary>
    public static List<GraphNode> Navigate(GraphNode _start, GraphNode _destNode)
    {
        List<GraphNode> list = new List<GraphNode>();
        if (_start == null || _destNode == null)
        {
            return null;
        }
        if (_start == _destNode)
        {
            list.Add(_start);
            return list;
        }
        ms_searchIndex++;
        BinaryHeapM<GraphNode> binaryHeapM = new BinaryHeapM<GraphNode>(50);
        Vector3 position = _destNode.transform.position;
        binaryHeapM.Clear();
        int num = 1000;
        GraphNode graphNode = _start;
        graphNode.m_SearchID = ms_searchIndex;
        graphNode.m_DistTraveled = 0f;
        // The estimate is the straight-line distance to the destination; together with the
        // travelled cost it makes up GetScore.
        graphNode.m_DistToTarget = (_destNode.transform.position - graphNode.transform.position).magnitude;

        while (graphNode != _destNode && graphNode != null && --num > 0)
        {
            foreach (GraphNode next in graphNode.m_Next)
            {
                if (!(next == null))
                {
                    // The destination is accepted as soon as it appears as a neighbour. The break
                    // leaves the foreach, and the while condition then ends the search.
                    if (next == _destNode)
                    {
                        next.m_PreviousNav = graphNode;
                        graphNode = next;
                        break;
                    }
                    Vector3 vector = next.transform.position - graphNode.transform.position;
                    float magnitude = vector.magnitude;
                    float num2 = graphNode.m_DistTraveled + magnitude;
                    if (next.m_SearchID != ms_searchIndex || next.m_DistTraveled > num2)
                    {
                        next.m_DistTraveled = num2;
                        next.m_SearchID = ms_searchIndex;
                        next.m_DistToTarget = (position - next.transform.position).magnitude;
                        next.m_PreviousNav = graphNode;
                        binaryHeapM.Add(next);
                    }
                }
            }
            if (graphNode != _destNode)
            {
                if (binaryHeapM.numberOfItems == 0)
                {
                    graphNode = null;
                }
                else
                {
                    graphNode = binaryHeapM.Remove();
                }
            }
        }
        // For example, with the route S→A→D, D is added, then A (D's predecessor). The walk stops
        // at S without adding it, and the reverse yields [A, D].
        if (graphNode == _destNode)
        {
            list.Add(graphNode);
            GraphNode graphNode2 = graphNode;
            while (true)
            {
                if (graphNode2.m_PreviousNav != null && graphNode2.m_PreviousNav != _start)
                {
                    list.Add(graphNode2.m_PreviousNav);
                }
                if (graphNode2.m_PreviousNav == _start || graphNode2.m_PreviousNav == null)
                {
                    break;
                }
                graphNode2 = graphNode2.m_PreviousNav;
            }
            list.Reverse();
            return list;
        }
        return null;
    }

    /// <summary>
    /// Picks a random point within m_Radius of the node on the horizontal plane. If a NavMesh point
    /// lies within 5 units, x and z are snapped to it, and y stays at the node's height.
    /// </summary>
    public Vector3 GetRandomPos()
    {
        Vector3 v = UnityEngine.Random.insideUnitCircle;
        // The unit-circle vector arrives as (x, y, 0); this moves it onto the x-z plane.
        v.z = v.y;
        v.y = 0f;
        v = v * m_Radius + transform.position;
        NavMeshHit navMeshHit;
        if (NavMesh.SamplePosition(v, out navMeshHit, 5f, 65535))
        {
            Vector3 position = navMeshHit.position;
            v.x = position.x;
            v.z = navMeshHit.position.z;
        }
        return v;
    }

    /// <summary>
    /// Unity's null check also catches destroyed nodes. Stepping i back rechecks the entry that
    /// shifted into the removed slot.
    /// </summary>
    public void Cleanup()
    {
        for (int i = 0; i < m_Next.Count; i++)
        {
            if (m_Next[i] == null)
            {
                m_Next.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Starts at the nearest node on the tile containing _pos and returns the first node reached on
    /// a different tile. Returns null when the tile ID is 0, when no node is on that tile, or when
    /// none is found within a route cost of 150.
    /// </summary>
    public static GraphNode FindNearestExitNode(Vector3 _pos)
    {
        ushort tileID = TileMap.Get().GetTileID(_pos);
        if (tileID == 0)
        {
            return null;
        }
        GraphNode graphNode = FindNearestGraphNodeWithASecureID(tileID, _pos);
        if (graphNode == null)
        {
            return null;
        }
        // The start node comes from tileID's own list, so it fails this test and the search has to
        // move off the tile.
        List<GraphNode> list = SearchNodes(graphNode, 0f, 150f, (GraphNode x) => x.m_SecureID != tileID, 1);
        if (list == null || list.Count == 0)
        {
            return null;
        }
        return list[0];
    }

    /// <summary>
    /// Works like FindNearestExitNode but looks for the first node on a non-secure tile. A start
    /// node that is already non-secure is returned at once, since SearchNodes tests the start
    /// first.
    /// </summary>
    public static GraphNode FindNearestNonSecureNode(Vector3 _pos)
    {
        ushort tileID = TileMap.Get().GetTileID(_pos);
        if (tileID == 0)
        {
            return null;
        }
        GraphNode graphNode = FindNearestGraphNodeWithASecureID(tileID, _pos);
        if (graphNode == null)
        {
            return null;
        }
        GraphNode startNode = graphNode;
        float minDist = 0f;
        float maxDist = 150f;
        if (ms_NotSecureCriteria == null)
        {
            ms_NotSecureCriteria = new FoundCriteria((GraphNode x) => !x.m_IsSecure);
        }
        List<GraphNode> graphNodeList = SearchNodes(startNode, minDist, maxDist, ms_NotSecureCriteria, 1);
        if (graphNodeList == null || graphNodeList.Count == 0)
        {
            return null;
        }
        return graphNodeList[0];
    }

    /// <summary>
    /// Linear scan over every node filed under any listed ID. On equal distances the first one
    /// found is kept, and null is returned if none of the IDs has nodes.
    /// </summary>
    public static GraphNode FindNearestGraphNodeWIthSecureID(List<uint> _secureID, Vector3 _pos)
    {
        float num = float.MaxValue;
        GraphNode result = null;
        foreach (ushort id in _secureID)
        {
            if (m_NodeBySecureID.ContainsKey(id))
            {
                List<GraphNode> graphList = m_NodeBySecureID[id];
                foreach (GraphNode gn in graphList)
                {
                    float num2 = (_pos - gn.transform.position).magnitude;
                    if (num2 < num)
                    {
                        num = num2;
                        result = gn;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Single-ID form of the scan above; returns null when the ID has no nodes.
    /// </summary>
    public static GraphNode FindNearestGraphNodeWithASecureID(ushort sid, Vector3 _pos)
    {
        float num = float.MaxValue;
        GraphNode result = null;
        if (m_NodeBySecureID.ContainsKey(sid))
        {
            List<GraphNode> graphList = m_NodeBySecureID[sid];
            foreach (GraphNode gn in graphList)
            {
                float num2 = (_pos - gn.transform.position).magnitude;
                if (num2 < num)
                {
                    num = num2;
                    result = gn;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Filter for AIWorld.FindGroup that keeps UIDs carrying a non-secure GraphNode.
    /// </summary>
    private static bool nodeNotSecure(UID _uid)
    {
        GraphNode component = _uid.GetComponent<GraphNode>();
        if (component != null && component.m_IsSecure == false)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a random point on the circle around _mid that lies inside the node's circle. The
    /// point is found by turning the direction toward the node by up to the half-angle of the
    /// shared arc.
    /// </summary>
    private static bool CircleIntersectsCircle(Vector3 _mid, float _radius, GraphNode _gn, out Vector3 _out)
    {
        Vector3 vector = _gn.transform.position - _mid;
        float magnitude = vector.magnitude;
        // num2 is the distance from _mid along the centre line to the chord where the circles
        // cross. For example, r=3, node radius 2 and d=4 give (16-4+9)/8 = 2.625, which is below
        // 3, so the circles cross.
        float num = magnitude * magnitude - _gn.m_Radius * _gn.m_Radius + _radius * _radius;
        float num2 = num / (2f * magnitude);
        if (num2 < _radius)
        {
            float num3 = Mathf.Sqrt(_radius * _radius - num2 * num2);
            // This is the half-angle of the arc inside the node's circle. In the example the
            // half-chord is sqrt(9-6.89)≈1.45, so the angle is atan(1.45/2.625)≈0.505 rad≈28.9°.
            float f = Mathf.Atan(num3 / num2);
            // Scales the angle by a random factor in -1..1, so the point can land on either side
            // of the centre line.
            f *= ((UnityEngine.Random.value - 0.5f) * 2f);
            vector.Normalize();
            vector *= _radius;
            // Converts radians to degrees and rotates about the vertical axis.
            Quaternion q = Quaternion.AngleAxis(f / 3.14159274f * 180f, Vector3.up);
            vector = q * vector;
            _out = _mid + vector;
            return true;
        }
        _out = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Solves |_a + t(_b-_a) - _mid|² = _radius² for t and returns the first solution within the
    /// segment, with t in _along. For example, a=(0,0,0), b=(10,0,0), mid=(5,0,0) and r=3 give
    /// roots 0.2 and 0.8, so _out is (2,0,0).
    /// </summary>
    private static bool IntersectsCircumference(Vector3 _a, Vector3 _b, Vector3 _mid, float _radius, out Vector3 _out, out float _along)
    {
        Vector3 vector = _b - _a;
        Vector3 rhs = _a - _mid;
        float num = Vector3.Dot(vector, vector);
        float num2 = 2f * Vector3.Dot(rhs, vector);
        float num3 = Vector3.Dot(rhs, rhs) - _radius * _radius;
        float num4 = num2 * num2 - 4f * num * num3;
        if (num4 < 0f)
        {
            _along = 0f;
            _out = Vector3.zero;
            return false;
        }
        num4 = Mathf.Sqrt(num4);
        float num5 = (0f - num2 - num4) / (2f * num);
        float num6 = (0f - num2 + num4) / (2f * num);
        // The smaller root is the entry point. When _a starts inside the circle that root is
        // negative, and the exit point is used.
        if (num5 >= 0f && num5 <= 1f)
        {
            _out = _a + vector * num5;
            _along = num5;
            return true;
        }
        if (num6 >= 0f && num6 <= 1f)
        {
            _out = _a + vector * num6;
            _along = num6;
            return true;
        }
        _out = Vector3.zero;
        _along = 0f;
        return false;
    }

    /// <summary>
    /// Tries bubbles in random order. For each, it looks for a point on the bubble's circumference
    /// that is inside a nearby non-secure node's circle. Failing that, it looks for a point where a
    /// link from such a node crosses the circumference, outside every other bubble. Either point
    /// must also pass AIWorld.IsUnderPopulated.
    /// </summary>
    public static bool FindTeleportPos(List<Vector3> _bubbleMids, float _radius, out Vector3 _out, out GraphNode _a, out GraphNode _b)
    {
        _out = Vector3.zero;
        _a = null;
        _b = null;
        // Shuffles the caller's list in place.
        Utils.Shuffle(_bubbleMids);
        foreach (Vector3 vector in _bubbleMids)
        {
            // Nodes within twice the bubble radius, filtered to non-secure ones.
            List<UID> list = AIWorld.Get().FindGroup(GroupID.GraphNodes, vector, _radius * 2f, nodeNotSecure, false);
            Utils.Shuffle(list);
            for (int i = 0; i < list.Count; i++)
            {
                UID uid = list[i];
                GraphNode component = uid.GetComponent<GraphNode>();
                // First pass: on success _b is null, because the point belongs to a single node.
                if (CircleIntersectsCircle(vector, _radius, component, out _out) && AIWorld.Get().IsUnderPopulated(_out, 1f))
                {
                    VelleZo.DrawCircleP(_out, 1f, Color.magenta, DebugLineType.NONE, 1f);
                    VelleZo.DrawCircleP(vector, _radius, Color.magenta, DebugLineType.NONE, 1f);
                    _a = component;
                    _b = null;
                    return true;
                }
            }

            // Second pass over links from the same nodes; on success _a and _b are the link's
            // endpoints.
            for (int i = 0; i < list.Count; i++)
            {
                UID uid = list[i];
                GraphNode component = uid.GetComponent<GraphNode>();
                Vector3 position = component.transform.position;                
                foreach (GraphNode n in component.m_Next)
                {
                    if (n == null)
                        continue;
                    Vector3 position2 = n.transform.position;
                    float f;
                    if (IntersectsCircumference(position, position2, vector, _radius, out _out, out f))
                    {
                        // A crossing is skipped only when both the neighbour and the crossing
                        // point are on secure tiles.
                        if (n.m_IsSecure && TileMap.Get().IsTileSecure(_out))
                        {
                            continue;
                        }
                        if (!AIWorld.Get().IsUnderPopulated(_out, 1f))
                        {
                            continue;
                        }
                        Vector3 a = position - position2;
                        Vector3 vector2 = a;
                        vector2.x = vector2.z;
                        vector2.z = -a.x;
                        vector2.Normalize();
                        float num = Mathf.Lerp(component.m_Radius, n.m_Radius, f);
                        num = UnityEngine.Random.value * num * 2f - num;
                        bool flag = false;
                        // Unity's Vector3 equality is approximate, so the current bubble, and any
                        // bubble at the same centre, is skipped in this check.
                        foreach (Vector3 vector3 in _bubbleMids)
                        {
                            if (vector3 == vector)
                            {
                                continue;
                            }
                            Vector3 vector4 = _out - vector3;
                            if (vector4.magnitude < _radius)
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (!flag)
                        {
                            _a = component;
                            _b = n;
                            VelleZo.DrawCircleP(_out, 1f, Color.cyan, DebugLineType.NONE, 1f);
                            VelleZo.DrawCircleP(vector, _radius, Color.cyan, DebugLineType.NONE, 1f);
                            return true;
                        }
                    }
                }
            }
        }
        // When false is returned, _out may still hold a rejected candidate, so it only has meaning
        // on true.
        return false;
    }
}
