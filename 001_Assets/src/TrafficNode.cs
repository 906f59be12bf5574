/*
 * Keeps a static road graph of waypoints. Each node links forward through m_Next and backward
 * through m_Previous. In Awake it builds one TrafficEdge per forward link and adds it to a spatial
 * grid shared by all nodes; in Start it registers itself in a shared SUID map and tags its edges
 * with road name indices. Static queries find the nearest edge or node to a position, filtered by
 * the CheckValid* callbacks, and three best-first searches (node-based Navigate, edge-based
 * Navigate, and Search) reuse per-object scratch fields stamped with a shared search index, so no
 * reset pass is needed between searches. Nodes also queue waiting cars and draw editor gizmos.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Because of ExecuteInEditMode, Awake, Start and OnDestroy also run in the editor, so the static
/// grid and SUID map fill there too.
/// </summary>
[ExecuteInEditMode]
public class TrafficNode : MonoBehaviour, IEnumerable, IPosition, IScore
{
    /// <summary>
    /// Filled in Start; when two nodes share a SUID the first to start wins and the other is not
    /// registered. Nothing in this class removes entries.
    /// </summary>
    public static Dictionary<int, TrafficNode> ms_SUIDToTrafficNode = new Dictionary<int, TrafficNode>();

    /// <summary>
    /// Created by the first node to wake and set back to null when the live node count falls to
    /// zero in OnDestroy.
    /// </summary>
    private static SpatialGridLine<TrafficEdge> m_Spatial;
    /// <summary>
    /// Raised in Awake and lowered in OnDestroy; it decides when the shared grid is dropped.
    /// </summary>
    private static int ms_LiveNodeCount = 0;

    public int m_SUID;

    public bool m_OneWay;
    public bool m_CarHeightFromNodes;
    public bool m_FakeRoad;
    public bool m_DoNotUse;
    [HideInInspector]
    public bool m_ParkingInUse;

    public bool m_ParkingSpace;
    public int m_JunctionCount;
    public List<TrafficNode> m_Next = new List<TrafficNode>();
    public List<TrafficNode> m_Previous = new List<TrafficNode>();

    public Door m_Door;

    public QueueList<CarAI> m_Waiting = new QueueList<CarAI>();
    public bool m_ParkingDeadEnd; // This node the last one it's a dead end

    /// <summary>
    /// Each search increments this; a node whose m_SearchID differs counts as not yet reached in
    /// the current search, which replaces clearing every node's scratch fields.
    /// </summary>
    private static int ms_searchIndex = 13;

    /// <summary>
    /// Fetched lazily by the first Start that has an edge and never refreshed, so road IDs created
    /// later are not seen.
    /// </summary>
    private static TrafficRoadID[] ms_AllRoadIDs = null;

    /// <summary>
    /// Scratch state for searches: the stamp, the distance so far (g), the straight-line estimate
    /// (h), and the back-pointer used to rebuild the path.
    /// </summary>
    private int m_SearchID;
    private float m_DistTraveled;
    private float m_DistToTarget;
    private TrafficNode m_PreviousNav;

    /// <summary>
    /// Index-aligned with m_Next as built in Awake: m_Edges[i] is the edge to m_Next[i], and it is
    /// null where m_Next[i] was null.
    /// </summary>
    public TrafficEdge[] m_Edges;

    /// <summary>
    /// Flipped by each Navigate call so consecutive debug path lines alternate green and red.
    /// </summary>
    private static bool m_NavColour = false;

    private string navText;

    /// <summary>
    /// Yields forward neighbours first, then backward ones; a node present in both lists is yielded
    /// twice.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        foreach (var o in m_Next)
            yield return o;
        foreach (var o in m_Previous)
            yield return o;
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unregistered SUID throws KeyNotFoundException rather than
    /// returning null.
    /// </summary>
    public static TrafficNode GetFromSUID(int _suid)
    {
        return ms_SUIDToTrafficNode[_suid];
    }

    public static SpatialGridLine<TrafficEdge> GetSpatial()
    {
        return m_Spatial;
    }

    /// <summary>
    /// Needs every node to have run Awake first, since m_Edges is iterated without a null check.
    /// Only objects found by FindObjectsOfType are reset.
    /// </summary>
    public static void ResetAll()
    {
        TrafficNode[] all = FindObjectsOfType<TrafficNode>();
        foreach (TrafficNode tn in all)
        {
            tn.m_Waiting.Clear();

            foreach (TrafficEdge te in tn.m_Edges)
            {
                if (te != null)
                {
                    // Assigns a fresh list rather than clearing it, so any code still holding the
                    // old list keeps its contents.
                    te.m_CarsOnRoad = new LinkedList<CarAI>();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first non-null slot, which is the edge to the first non-null forward neighbour;
    /// logs and returns null if there is none.
    /// </summary>
    public TrafficEdge GetFirstEdgeOut()
    {
        for (int i = 0; i < m_Edges.Length; i++)
        {
            if (m_Edges[i] != null)
            {
                return m_Edges[i];
            }
        }
        Debug.LogError(name + " traffic node has no exit edges", gameObject);
        return null;
    }

    public Vector3 GetPos()
    {
        return transform.position;
    }

    /// <summary>
    /// Squared distance avoids a square root; compare it only against squared radii.
    /// </summary>
    public float SqrDistToPoint(ref Vector3 _point)
    {
        return ((_point - GetPos()).sqrMagnitude);
    }

    public void AddWaiting(CarAI _car)
    {
        m_Waiting.Enqueue(_car);
    }

    /// <summary>
    /// Returns null on an empty queue, whereas PopWaiting defers entirely to QueueList.Dequeue.
    /// </summary>
    public CarAI PeekWaiting()
    {
        if (m_Waiting.Count > 0)
        {
            return m_Waiting.Peek();
        }
        return null;
    }

    public CarAI PopWaiting()
    {
        return m_Waiting.Dequeue();
    }

    public bool RemoveWaiting(CarAI _car)
    {
        return m_Waiting.Remove(_car);
    }

    /// <summary>
    /// Score for IScore: distance travelled plus the straight-line estimate to the target. Search
    /// sets the estimate to 0, so its score is the distance alone.
    /// </summary>
    public float GetScore()
    {
        return m_DistTraveled + m_DistToTarget;
    }

    public delegate bool SearchComplete(TrafficNode _tn);

    /// <summary>
    /// Rejects an edge if either end is a parking dead end or DoNotUse, or if its end node is a
    /// fake road. The position and flag arguments exist only to match the filter signature.
    /// </summary>
    public static bool CheckIsNotACarpark(Vector3 _pos, TrafficEdge _tn, bool _carParksAllowed)
    {
        return !(_tn.m_StartNode.m_ParkingDeadEnd || _tn.m_EndNode.m_ParkingDeadEnd || _tn.m_EndNode.m_FakeRoad ||
                 _tn.m_EndNode.m_DoNotUse || _tn.m_StartNode.m_DoNotUse);
    }

    /// <summary>
    /// Returns the start node of the nearest edge, with the node ahead in _next and the fraction
    /// along it in _along. On a two-way road the edge may be flipped to match the side of the road
    /// the position is on.
    /// </summary>
    public static TrafficNode FindNearestTrafficNode(Vector3 _pos, out TrafficNode _next, out float _along, float _radius, bool _carParksAllowed = true, CarAI m_Owner=null)
    {
        _next = null;
        _along = 0.0f;
        // Before any node has woken, the grid does not exist and the result is null with _next
        // null.
        if (m_Spatial == null)
        {
            return null;
        }
        TrafficEdge closest;
        if (_carParksAllowed)
        {
            // With car parks allowed no filter is passed at all, so DoNotUse and fake-road edges
            // can also match.
            closest = m_Spatial.FindNearest(_pos, _radius, null, out _along, _carParksAllowed);
        }
        else
        {
            closest = m_Spatial.FindNearest(_pos, _radius, CheckIsNotACarpark, out _along, _carParksAllowed);
        }
        if (closest == null)
        {
            return null;
        }
        // The reverse link exists, so the road is two-way and the position's side decides the
        // direction of travel.
        if (closest.m_EndNode.m_Next.Contains(closest.m_StartNode))
        {
            Vector3 dirToStart = _pos - closest.m_StartPos;
            dirToStart.Normalize();
            Vector3 dirToEnd = closest.m_EndPos - closest.m_StartPos;
            dirToEnd.Normalize();
            // The sign of the y component tells which side of the start-to-end line the position
            // lies on.
            Vector3 crossy = Vector3.Cross(dirToStart, dirToEnd);
            if (crossy.y < 0.0f)
            {
                // The edge is treated as running end to start, so the fraction is mirrored: 0.3
                // along start to end becomes 0.7 along end to start.
                _along = 1.0f - _along;
                _next = closest.m_StartNode;
                // flip our pos on the edge so we dont inverse our position on the road
                if (DebugOptions.ms_DebugEnabled && m_Owner != null)
                    m_Owner.Log(_pos + " flip edge because crossy<0.0f res  " + closest.m_EndNode + " " + closest.m_StartNode + " along " + _along);
                return closest.m_EndNode;
            }
            else
            {
                if (DebugOptions.ms_DebugEnabled && m_Owner != null)
                    m_Owner.Log(_pos + " teleport to crossy>0.0f res  " + closest.m_EndNode + " " + closest.m_StartNode + " along " + _along); 
            }
        }
        _next = closest.m_EndNode;
        return closest.m_StartNode;
    }

    /// <summary>
    /// Unfiltered nearest-edge lookup that returns whichever endpoint is closer to the position.
    /// _next is left null on every path.
    /// </summary>
    public static TrafficNode FindNearestParkingNode(Vector3 _pos, out TrafficNode _next, out float _along, float _radius)
    {
        _next = null;
        _along = 0.0f;
        if (m_Spatial == null)
        {
            Debug.LogError(" trying to use traffic Spatial before its been init");
            return null;
        }
        TrafficEdge closest = m_Spatial.FindNearest(_pos, _radius, null, out _along, true);
        if (closest == null)
        {
            return null;
        }
        Vector3 dist = _pos - closest.m_StartPos;
        float m1 = dist.magnitude;
        Vector3 dist2 = _pos - closest.m_EndPos;
        float m2 = dist2.magnitude;
        if (m1 < m2)
            return closest.m_StartNode;
        return closest.m_EndNode;
    }

    /// <summary>
    /// Filter for FindNearestTrafficEdge. Parking nodes are rejected unless allowed, fake or
    /// DoNotUse nodes are always rejected, and on two-way edges the position must lie on the
    /// positive-cross side, which picks one of the edge pair between the same nodes.
    /// </summary>
    public static bool CheckValidEdge(Vector3 _pos, TrafficEdge _edge, bool _CarParkAllowed=false)
    {
        if (!_CarParkAllowed)
        {
            // cars with no parking spaces should not try to nav into parking areas
            if (_edge.m_EndNode.m_ParkingSpace || _edge.m_EndNode.m_ParkingDeadEnd ||
                 _edge.m_StartNode.m_ParkingSpace || _edge.m_StartNode.m_ParkingDeadEnd)
                return false;
        }

        // cars should not try to route into fake road edges
        if (_edge.m_EndNode.m_FakeRoad || _edge.m_EndNode.m_DoNotUse)
            return false;
        if (_edge.m_StartNode.m_FakeRoad || _edge.m_StartNode.m_DoNotUse)
            return false;

        // One-way edges have no partner edge in the other direction, so they are accepted from
        // either side.
        if (!_edge.m_OneWay)
        {
            Vector3 dirToStart = _pos - _edge.m_StartPos;
            dirToStart.Normalize();
            Vector3 dirToEnd = _edge.m_EndPos - _edge.m_StartPos;
            dirToEnd.Normalize();
            Vector3 crossy = Vector3.Cross(dirToStart, dirToEnd);
            if (crossy.y < 0.0f)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Applies only the side test, even to one-way edges, and ignores the parking, fake and
    /// DoNotUse flags.
    /// </summary>
    public static bool CheckValidEdgeFakeAllowed(Vector3 _pos, TrafficEdge _edge, bool _CarParkAllowed = false)
    {
        Vector3 dirToStart = _pos - _edge.m_StartPos;
        dirToStart.Normalize();
        Vector3 dirToEnd = _edge.m_EndPos - _edge.m_StartPos;
        dirToEnd.Normalize();
        Vector3 crossy = Vector3.Cross(dirToStart, dirToEnd);
        if (crossy.y < 0.0f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null with _along 0 before the grid exists; otherwise it picks one of the two filters
    /// by _fakeAllowed.
    /// </summary>
    public static TrafficEdge FindNearestTrafficEdge(Vector3 _pos, out float _along, float _radius, bool _fakeAllowed = false, bool _CarParkAllowed = false)
    {
        _along = 0.0f;
        if (m_Spatial == null)
        {
            return null;
        }
        if (_fakeAllowed)
        {
            return m_Spatial.FindNearest(_pos, _radius, CheckValidEdgeFakeAllowed, out _along, _CarParkAllowed);
        }
        return m_Spatial.FindNearest(_pos, _radius, CheckValidEdge, out _along, _CarParkAllowed);
    }

    /// <summary>
    /// Registers the node by SUID, then tags each edge with the name index of any TrafficRoadID
    /// whose paired node lists hold the edge's two endpoints, in either order.
    /// </summary>
    void Start()
    {
        // A SUID of zero counts as unassigned; the node is then never registered and GetFromSUID
        // cannot find it.
        if (m_SUID == 0)
        {
            Debug.LogError(name + " need to run update SUIDS to give traffic node SUIDS", this.gameObject);
        }
        else
        {
            if (!ms_SUIDToTrafficNode.ContainsKey(m_SUID))
            {
                ms_SUIDToTrafficNode.Add(m_SUID, this);
            }
        }

        if (m_Edges != null)
        {
            for (int i = 0; i < m_Edges.Length; i++)
            {
                TrafficEdge edge = m_Edges[i];
                if (edge == null)
                    continue;

                if (ms_AllRoadIDs == null)
                {
                    ms_AllRoadIDs = FindObjectsOfType<TrafficRoadID>();
                }

                // Scans every road ID for every edge, and a later match overwrites an earlier one,
                // so the last matching road ID in the array decides the index.
                for (int j = 0; j < ms_AllRoadIDs.Length; j++)
                {
                    TrafficRoadID rid = ms_AllRoadIDs[j];

                    for (int k = 0; k < rid.m_NodesDebug.Count; k++)
                    {
                        // Pairs are read only up to the shorter of the two lists.
                        if (rid.m_NodesDebug2.Count > k)
                        {
                            if (edge.m_StartNode == rid.m_NodesDebug[k] && edge.m_EndNode == rid.m_NodesDebug2[k])
                            {
                                edge.m_RoadNameIndex = rid.m_NameIndex;
                            }
                            if (edge.m_StartNode == rid.m_NodesDebug2[k] && edge.m_EndNode == rid.m_NodesDebug[k])
                            {
                                edge.m_RoadNameIndex = rid.m_NameIndex;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes every link forward: null forward entries are dropped, non-null backward entries are
    /// appended, and the backward list is emptied. Neighbours' lists and m_Edges are not updated,
    /// and a node already in both lists ends up twice in m_Next.
    /// </summary>
    public int MovePreviousToNext()
    {
        for (int i = m_Next.Count - 1; i >= 0; i--)
        {
            if (m_Next[i] == null)
            {
                m_Next.RemoveAt(i);
            }
        }

        foreach (TrafficNode tn in m_Previous)
        {
            if (tn != null)
            {
                m_Next.Add(tn);
            }
        }
        m_Previous.Clear();

        return m_Next.Count;
    }

    /// <summary>
    /// Runs before Start, so the grid and edges exist by the time any node registers its SUID or
    /// tags road names.
    /// </summary>
    void Awake()
    {
        ms_LiveNodeCount++;
        if (m_Spatial == null)
        {
            m_Spatial = new SpatialGridLine<TrafficEdge>(60, 60, 50.0f, Vector3.zero);
        }
        // A parking space always counts as a dead end, which the searches and the car-park filters
        // rely on.
        if (m_ParkingSpace)
        {
            m_ParkingDeadEnd = true;
        }

        // Sized to m_Next.Count, and j advances even past null neighbours, so slot indices stay
        // aligned with m_Next for GetEdgeTo.
        m_Edges = new TrafficEdge[m_Next.Count];
        int j = 0;
        foreach (TrafficNode tn in m_Next)
        {
            if (tn != null)
            {
                TrafficEdge newEdge = new TrafficEdge(this, tn, transform.position, tn.transform.position);
                m_Edges[j] = newEdge;
                m_Spatial.AddLine(transform.position, tn.transform.position, newEdge);
            }
            j++;
        }
    }

    public int JunctionCount()
    {
        return m_JunctionCount;
    }

    /// <summary>
    /// AddNext and AddPrev call each other; the Contains checks end the recursion. For
    /// a.AddNext(b): b joins a.m_Next, b.AddPrev(a) adds a to b.m_Previous, and its call back to
    /// a.AddNext(b) finds b already present. Neither rebuilds m_Edges.
    /// </summary>
    public void AddNext(TrafficNode next)
    {
        if (!m_Next.Contains(next))
        {
            m_Next.Add(next);
            next.AddPrev(this);
        }
    }

    public void AddPrev(TrafficNode prev)
    {
        if (!m_Previous.Contains(prev))
        {
            m_Previous.Add(prev);
            prev.AddNext(this);
        }
    }

    /// <summary>
    /// Splices this node out, using its first previous node as the replacement. Each forward
    /// neighbour's back link to this becomes prev, prev gains the forward neighbours it lacks and
    /// drops this, and any other previous node's forward link to this is redirected to prev. For
    /// A→this→C, A ends up linked to C. Nothing happens if the first previous entry is missing or
    /// null.
    /// </summary>
    public void deleteNodeAndPatch()
    {
        if (m_Previous == null || m_Previous.Count == 0 || m_Previous[0] == null)
            return;
        TrafficNode prev = m_Previous[0];
        foreach (TrafficNode tn in m_Next)
        {
            if (tn != null && tn.m_Previous != null)
            {
                for (int i = 0; i < tn.m_Previous.Count; i++)
                {
                    if (tn.m_Previous[i] == this)
                    {
                        tn.m_Previous[i] = prev;
                    }
                }
            }
        }

        foreach (TrafficNode tn in m_Previous)
        {
            if (tn != null && tn.m_Next != null)
            {
                if (tn == prev)
                {
                    foreach (TrafficNode xtn in m_Next)
                    {
                        if (xtn != null && xtn.m_Previous != null)
                        {
                            if (!tn.m_Next.Contains(xtn))
                            {
                                prev.m_Next.Add(xtn);
                            }
                        }
                    }
                    tn.m_Next.Remove(this);
                }
                else
                {
                    for (int i = 0; i < tn.m_Next.Count; i++)
                    {
                        if (tn.m_Next[i] == this)
                        {
                            tn.m_Next[i] = prev;
                        }
                    }
                }
            }
        }

    }
    /// <summary>
    /// Removes this node from its forward neighbours' back lists and from its previous neighbours'
    /// forward lists; its own lists are left as they are.
    /// </summary>
    public void deleteLinks()
    {
        foreach (TrafficNode tn in m_Next)
        {
            if (tn != null && tn.m_Previous != null)
            {
                tn.m_Previous.Remove(this);
            }
        }

        foreach (TrafficNode tn in m_Previous)
        {
            if (tn != null && tn.m_Previous != null)
            {
                tn.m_Next.Remove(this);
            }
        }
    }

    public bool IsConnectedTo(TrafficNode wp)
    {
        return m_Previous.Contains(wp) || m_Next.Contains(wp);
    }

    /// <summary>
    /// Patches neighbours around this node first, then drops the shared grid once the last live
    /// node is gone, so the next node to wake builds a new one.
    /// </summary>
    public void OnDestroy()
    {
        deleteNodeAndPatch();
        if (--ms_LiveNodeCount <= 0)
        {
            ms_LiveNodeCount = 0;
            m_Spatial = null;
        }
    }
    /// <summary>
    /// Uniform Catmull-Rom spline through p1 and p2, with p0 and p3 shaping the tangents: t = 0
    /// gives p1 and t = 1 gives p2.
    /// </summary>
    static public Vector3 catMullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Vector3 f1 = 2 * p1;
        Vector3 f2 = (-p0 + p2) * t;
        Vector3 f3 = ((2 * p0) - (5 * p1) + (4 * p2) - p3) * (t * t);
        Vector3 f4 = ((-p0 + (3 * p1) - (3 * p2) + p3)) * (t * t * t);
        Vector3 result = f1 + f2 + f3 + f4;
        result *= 0.5f;
        return result;
    }

    /// <summary>
    /// For each forward link, draws a line offset 2.5 to one side and shortened by 3 at each end,
    /// plus two short strokes at this node's end that form an arrowhead.
    /// </summary>
    void DrawParrallel()
    {
        Vector3 pos = transform.position;

        foreach (TrafficNode tn in m_Next)
        {
            if (tn != null)
            {
                Vector3 dirPos2 = tn.transform.position;
                Vector3 dir = pos - dirPos2;
                dir.Normalize();
                // Rotates dir 90 degrees about the vertical axis while keeping its y, giving a
                // sideways offset.
                Vector3 ydir = new Vector3(-dir.z, dir.y, dir.x) * 2.5f;
                dir *= 3.0f;
                Vector3 cross = Vector3.Cross(ydir, dir);
                Color col = cross.y > 0.0f ? Color.magenta : Color.yellow;
                col = Color.magenta;
                VelleZo.DrawGizmoLine(dirPos2 + ydir + dir, pos + ydir - dir, col);

                VelleZo.DrawGizmoLine(pos + ydir * 1.5f - dir * 1.5f, pos + ydir - dir, col);
                VelleZo.DrawGizmoLine(pos + ydir * 0.5f - dir * 1.5f, pos + ydir - dir, col);
            }
        }
    }

    /// <summary>
    /// Finds the quadratic Bezier point at t by de Casteljau: q0 and q1 are the two first-level
    /// lerps, and their lerp at t is the curve point. The returned point is shifted 2.5 to the side
    /// of the q0 to q1 tangent. The green construction line is drawn on every call.
    /// </summary>
    Vector3 GetQuadBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        Vector3 q0 = ((p1 - p0) * t) + p0;
        Vector3 q1 = ((p2 - p1) * t) + p1;
        VelleZo.DrawGizmoLine(q0, q1, Color.green);

        Vector3 dir = q1 - q0;
        dir.Normalize();
        Vector3 ydir = new Vector3(-dir.z, dir.y, dir.x) * 2.5f;
        Vector3 ydirPos = (q1 * t) + (q0 * (1.0f - t)) + ydir;

        return ydirPos;
    }

    /// <summary>
    /// Draws a rounded corner at p1 for both lanes. The curve starts _elbowLen before p1 and ends
    /// _elbowLen after it, or at p0 or p2 when a segment is shorter than that. Zero-length segments
    /// draw nothing.
    /// </summary>
    void DrawCurvedElbow(Vector3 p0, Vector3 p1, Vector3 p2, float _elbowLen)
    {
        Vector3 inDir = p1 - p0;
        Vector3 outDir = p2 - p1;
        float inLen = inDir.magnitude;
        float outLen = outDir.magnitude;

        if (inLen == 0.0f || outLen == 0.0f)
        {
            return;
        }

        inDir *= 1.0f / inLen;
        outDir *= 1.0f / outLen;

        // find dir and ydir
        Vector3 inYDir = new Vector3(-inDir.z, inDir.y, inDir.x);
        Vector3 outYDir = new Vector3(-outDir.z, outDir.y, outDir.x);

        // find start and end of required curve
        Vector3 curveStart;
        Vector3 curveEnd;
        if (inLen > _elbowLen)
        {
            curveStart = p1 - (inDir * _elbowLen);
        }
        else
        {
            curveStart = p0;
        }
        if (outLen > _elbowLen)
        {
            curveEnd = p1 + (outDir * _elbowLen);
        }
        else
        {
            curveEnd = p2;
        }

        // first half of road draws from wide start to middle
        // find start of line
        Vector3 lineStart = curveStart + (inYDir * 2.5f);
        
        float step = 0.1f;

        // draw wide line
        float t = step;
        // Samples t in steps of 0.1 below 1, joining each offset Bezier point to the previous one.
        while (t < 1.0f)
        {
            Vector3 pos = GetQuadBezier(curveStart, p1, curveEnd, t);
            VelleZo.DrawGizmoLine(lineStart, pos, Color.blue);
            lineStart = pos;
            t += step;
        }

        // second half of road draws from wide end to middle
        // find start of second half of line
        lineStart = curveEnd - (outYDir * 2.5f);

        // Swapping the start and end control points reverses the tangent, so the same offset falls
        // on the opposite side and traces the other lane.
        t = step;
        while (t < 1.0f)
        {
            Vector3 pos = GetQuadBezier(curveEnd, p1, curveStart, t);
            VelleZo.DrawGizmoLine(lineStart, pos, Color.blue);
            lineStart = pos;
            t += step;
        }
    }

    /// <summary>
    /// In play mode, shows and links to the first waiting car. Backward links to nodes that are not
    /// one-way get green arrows, and forward links get white lines with arrowheads placed 20% of
    /// the way toward the neighbour.
    /// </summary>
    void OnDrawGizmos()
    {
        if (Application.isPlaying && m_Waiting.Count > 0)
        {
            CarAI ai = PeekWaiting();
            DEBUG_text.SetText(transform, " car " + ai.transform.name, true);
            VelleZo.DrawLine(transform.position + Vector3.up, ai.transform.position + Vector3.up, Color.magenta);
        }

        DrawParrallel();

        Gizmos.DrawIcon(transform.position, "trafficWaypoint.png", true);
        Gizmos.DrawWireCube(transform.position, new Vector3(0.5f, 0.5f, 0.5f));

        Vector3 prevpos = transform.position;
        if (m_Previous.Count > 0)
        {
            if (m_Previous[0] == null)
            {
                Debug.LogError("Previous tarffic node is null", transform);
            }
            else
            {
                prevpos = m_Previous[0].transform.position;
            }
        }
        Gizmos.color = Color.green;
        foreach (TrafficNode tn in m_Previous)
        {
            if (tn != null && !tn.m_OneWay)
            {
                float size = 0.2f;
                Vector3 dir = (tn.transform.position - transform.position);
                Vector3 start = dir * 0.2f + transform.position;
                dir.Normalize();
                // This perpendicular turns the other way from the one in DrawParrallel, so these
                // green lines sit on the opposite side.
                Vector3 y = new Vector3(dir.z, dir.y, -dir.x);

                VelleZo.DrawGizmoLine(tn.transform.position + y * size, transform.position + y * 0.1f, Color.green);
                VelleZo.DrawGizmoLine(start + y * size, start + y - dir + y * size, Color.green);
                VelleZo.DrawGizmoLine(start + y * size, start - y - dir + y * size, Color.green);
            }
        }

        Gizmos.color = Color.white;
        foreach (TrafficNode tn in m_Next)
        {
            Vector3 dir = transform.position - prevpos;
            dir.Normalize();
            if (tn != null)
            {
                VelleZo.DrawGizmoLine(tn.transform.position, transform.position, Color.white);

                Vector3 start = transform.position;
                Vector3 end = tn.transform.position;
                Vector3 ddir = end - start;
                Vector3 dirPos = (ddir * 0.2f) + start;
                ddir.Normalize();
                Vector3 yPos = new Vector3(ddir.z, ddir.y, -ddir.x);

                VelleZo.DrawGizmoLine(dirPos, dirPos + yPos - ddir, Color.white);
                VelleZo.DrawGizmoLine(dirPos, dirPos - yPos - ddir, Color.white);
            }
        }
    }

    /// <summary>
    /// Best-first search over nodes from the car's current link (_prev behind, _start ahead) to the
    /// destination link between _destNode and _destNext. It moves along both forward and backward
    /// links, skips near U-turns, and returns the nodes in travel order, or null with an error
    /// after 1000 expansions.
    /// </summary>
    public static List<TrafficNode> Navigate(TrafficNode _start, TrafficNode _prev, float _startAlong, TrafficNode _destNode, TrafficNode _destNext, float _destAlong)
    {
        m_NavColour = !m_NavColour;
        List<TrafficNode> path = new List<TrafficNode>();
        TrafficNode destFound = null;
        // The heuristic aims at the destination node's position, not the exact point _destAlong
        // along the link.
        Vector3 posDest = _destNode.transform.position;
        ms_searchIndex++;
        BinaryHeapM<TrafficNode> queue = new BinaryHeapM<TrafficNode>(50);
        queue.Clear();
        int steps = 1000;
        bool bDirectionsSame = false;

        /* This switch you only have to do one node away -*/
        if (_start == _destNext && _prev == _destNode)
        {
            if (_destAlong > _startAlong)
            {
                path.Add(_destNode);
                path.Add(_destNext);
                return path;
            }
            bDirectionsSame = true;
        }
        else if (_start == _destNode)
        {
            if (_prev == _destNext)
            {
                bDirectionsSame = true;
            }
            else
            {
                path.Add(_destNode);
                path.Add(_destNext);
                return path;
            }
        }

        TrafficNode current = _start;
        current.m_SearchID = ms_searchIndex;
        current.m_DistTraveled = 0.0f;
        current.m_PreviousNav = _prev;
        // Giving _start a back-pointer to _prev supplies the incoming direction for the first turn
        // test, and clearing _prev's back-pointer ensures backtracking stops there.
        _prev.m_PreviousNav = null;
        List<TrafficNode> ns = new List<TrafficNode>();
        while (current != null && (steps -= 1) > 0)
        {
            ns.Clear();
            foreach (TrafficNode tn in current.m_Next)
            {
                if (tn == null)
                    continue;
                Vector3 dirPos2 = tn.transform.position - current.transform.position;
                dirPos2.Normalize();
                Vector3 dir2 = current.transform.position - current.m_PreviousNav.transform.position;
                dir2.Normalize();
                // A dot product at or below -0.99 means the turn reverses by more than about 172
                // degrees, so that neighbour is skipped.
                float dp = Vector3.Dot(dir2, dirPos2);
                if (dp > -0.99f)
                    ns.Add(tn);
            }
            foreach (TrafficNode tn in current.m_Previous)
            {
                if (tn == null)
                    continue;
                Vector3 dirPos2 = tn.transform.position - current.transform.position;
                dirPos2.Normalize();
                Vector3 dir2 = current.transform.position - current.m_PreviousNav.transform.position;
                dir2.Normalize();
                float dp = Vector3.Dot(dir2, dirPos2);
                if (dp > -0.99f)
                    ns.Add(tn);
            }

            foreach (TrafficNode tn in ns)
            {
                if (tn == null)
                    continue;

                // Reaching the destination link in either direction ends the search at once;
                // setting steps to 0 also stops the outer loop.
                if (tn == _destNext && current == _destNode)
                {
                    tn.m_PreviousNav = current;
                    destFound = tn;
                    steps = 0;
                    break;
                }
                else if (current == _destNext && tn == _destNode)
                {
                    tn.m_PreviousNav = current;
                    destFound = tn;
                    steps = 0;
                    break;
                }
                else
                {
                    float distToPrev = (tn.transform.position - current.transform.position).magnitude;
                    float tnDistTraveled = current.m_DistTraveled + distToPrev;

                    // With bDirectionsSame every neighbour is queued again even if already
                    // reached, so loops can repeat until the step limit.
                    if (bDirectionsSame || (tn.m_SearchID != ms_searchIndex || tn.m_DistTraveled > tnDistTraveled))
                    {
                        tn.m_DistTraveled = tnDistTraveled;
                        tn.m_SearchID = ms_searchIndex;
                        tn.m_DistToTarget = (posDest - tn.transform.position).magnitude;
                        tn.m_PreviousNav = current;
                        queue.Add(tn);
                        string sss = "Nav: " + ms_searchIndex + " add node " + tn.transform.name + " dt " + tn.m_DistTraveled + " dtt " + tn.m_DistToTarget + " prev ";
                        DEBUG_text.ClearText(DebugPage.Persistent, tn.transform);
                        DEBUG_text.SetText(DebugPage.Persistent, tn.transform, sss);
                    }
                }
            }

            if (queue.numberOfItems == 0)
            {
                current = null;
            }
            else
            {
                current = queue.Remove();
            }
        }

        if (destFound != null)
        {
            current = destFound;
            int ctime = 0;
            // Walks back-pointers for at most 100 nodes, stopping at a null pointer or where the
            // start link is reached, then reverses to get start-to-destination order.
            while (ctime++ < 100)
            {
                path.Add(current);
                if (current.m_PreviousNav == null ||
                    (current == _start && current.m_PreviousNav == _prev) ||
                    (current == _prev && current.m_PreviousNav == _start))
                {
                    VelleZo.DrawLineP(_start.transform.position + Vector3.up, current.transform.position + Vector3.up, (!m_NavColour ? Color.green : Color.red), DebugLineType.VehicleNav);
                    path.Reverse();
                    return path;
                }
                current = current.m_PreviousNav;
            }
        }
        Debug.LogError("failed CAR nav");
        return null;
    }

    /// <summary>
    /// Returns the first non-null forward neighbour, or else the first non-null backward one, or
    /// null if both lists hold none.
    /// </summary>
    public TrafficNode GetFirstNext()
    {
        TrafficNode nextNode = m_Next.Count > 0 ? m_Next[0] : null;
        if (nextNode == null)
        {
            for (int j = 0; j < m_Next.Count; j++)
            {
                if (m_Next[j] != null)
                {
                    nextNode = m_Next[j];
                    break;
                }
            }
        }
        if (nextNode == null)
        {
            for (int j = 0; j < m_Previous.Count; j++)
            {
                if (m_Previous[j] != null)
                {
                    nextNode = m_Previous[j];
                    break;
                }
            }
        }
        return nextNode;
    }

    /// <summary>
    /// Best-first search over edges: each step expands the outgoing edges of the current edge's end
    /// node. The path is the end node of each edge from _from to _dest, so it begins at _from's end
    /// node and ends at _dest's end node.
    /// </summary>
    public static List<TrafficNode> Navigate(TrafficEdge _from, float _startAlong, TrafficEdge _dest, float _destAlong)
    {
        List<TrafficNode> path = new List<TrafficNode>();
        TrafficEdge destFound = null;
        // The reverse of the destination edge is always allowed as a next step, even as a U-turn.
        TrafficEdge _return = _dest.m_EndNode.GetEdgeTo(_dest.m_StartNode);
        Vector3 posDest = _dest.m_StartPos;
        m_NavColour = !m_NavColour;
        ms_searchIndex++;
        BinaryHeapM<TrafficEdge> queue = new BinaryHeapM<TrafficEdge>(50);
        queue.Clear();
        int steps = 1000;
        bool bDirectionsSame = false;

        /* This switch you only have to do one node away -*/
        if (_from == _dest)
        {
            // Same edge with the target further along: the only node needed is the edge's end.
            if (_destAlong > _startAlong)
            {
                path.Add(_dest.m_EndNode);
                return path;
            }
            bDirectionsSame = true;
        }

        // link strangly placed waypoints
        bool bAllowDeadEndTraverse = false;
        // Parking dead-end edges are skipped unless the start or destination edge touches one.
        if (_dest.m_EndNode.m_ParkingDeadEnd || _dest.m_StartNode.m_ParkingDeadEnd || _from.m_EndNode.m_ParkingDeadEnd || _from.m_StartNode.m_ParkingDeadEnd)
        {
            bAllowDeadEndTraverse = true;
        }

        TrafficEdge current = _from;
        current.m_SearchID = ms_searchIndex;
        current.m_DistTraveled = 0.0f;
        current.m_PreviousNav = null;
        List<TrafficEdge> ns = new List<TrafficEdge>();
        bool bLookForBestEntry = true;
        while (current != null && (steps -= 1) > 0)
        {
            ns.Clear();
            int good = 0;
            TrafficEdge bad = null;
            foreach (TrafficEdge tn in current.m_EndNode.m_Edges)
            {
                if (tn == null)
                    continue;

                // have we a way to traverse dead end parking spots
                if (!bAllowDeadEndTraverse && tn.m_EndNode.m_ParkingDeadEnd)
                {
                    continue;
                }

                // Only the first edge accepted in the whole search skips the turn test, because
                // the flag is cleared as soon as one is accepted. The reverse of the destination
                // and the destination itself always skip it.
                if (bLookForBestEntry || tn == _return || tn == _dest)
                {
                    ns.Add(tn);
                    good++;
                    bLookForBestEntry = false;
                    continue; // lets try all options
                }

                Vector3 dirNextEnd = tn.m_EndPos - tn.m_StartPos;
                dirNextEnd.Normalize();
                Vector3 dirEdgeStart = current.m_EndPos - current.m_StartPos;
                dirEdgeStart.Normalize();

                // find best edge direction
                float dp = Vector3.Dot(dirEdgeStart, dirNextEnd);
                if (dp > -0.99f)
                {
                    ns.Add(tn);
                    good++;
                }
                else
                {
                    bad = tn;
                }
            }
            // If every candidate fails the turn test, the last rejected one is used so a car can
            // still turn back at a dead end.
            if (good == 0 && bad != null)
                ns.Add(bad);

            foreach (TrafficEdge tn in ns)
            {
                if (tn == null)
                    continue;

                if (tn == _dest)
                {
                    tn.m_PreviousNav = current;
                    destFound = tn;
                    steps = 0;
                    break;
                }
                else
                {
                    // The cost is the edge length, since the vector's direction does not matter
                    // here.
                    Vector3 dirToNext = tn.m_StartPos - tn.m_EndPos;
                    float distToNext = dirToNext.magnitude;
                    float tnDistTraveled = current.m_DistTraveled + distToNext;
                    if (tn.m_SearchID != ms_searchIndex || tn.m_DistTraveled > tnDistTraveled)
                    {
                        tn.m_DistTraveled = tnDistTraveled;
                        tn.m_SearchID = ms_searchIndex;
                        tn.m_DistToTarget = (posDest - tn.m_EndPos).magnitude;
                        tn.m_PreviousNav = current;
                        queue.Add(tn);
                    }
                }
            }

            if (queue.numberOfItems == 0)
            {
                current = null;
            }
            else
            {
                current = queue.Remove();
            }
        }

        if (destFound != null)
        {
            current = destFound;
            int ctime = 0;
            while (ctime++ < 500)
            {
                path.Add(current.m_EndNode);
                // Stops at _from, whose back-pointer is null, or in the same-edge case, where
                // _dest and _from are the same edge. There the back-pointer was overwritten when
                // the loop closed, so the walk stops on meeting _from again after the first step.
                if (current.m_PreviousNav == null ||
                    (current == _from && bDirectionsSame != false && ctime>1) )
                {
                    VelleZo.DrawLineP(current.m_StartNode.transform.position + Vector3.up, current.m_EndNode.transform.position + Vector3.up, (!m_NavColour ? Color.green : Color.red), DebugLineType.VehicleNav);
                    path.Reverse();
                    return path;
                }
                current = current.m_PreviousNav;
            }
        }
        Debug.LogError("failed CAR nav");
        return null;
    }

    /// <summary>
    /// Best-first search along forward links only, from _from to the first node that satisfies
    /// _search. Nodes failing _nodeValid are never entered, and nodes are queued only while their
    /// path distance stays under _maxDist. The estimate is 0, so nodes leave the queue
    /// nearest-first.
    /// </summary>
    public static List<TrafficNode> Search(TrafficNode _from, SearchComplete _search, float _maxDist, SearchComplete _nodeValid)
    {
        List<TrafficNode> path = new List<TrafficNode>();
        TrafficNode destFound = null;
        ms_searchIndex++;
        BinaryHeapM<TrafficNode> queue = new BinaryHeapM<TrafficNode>(50);
        queue.Clear();
        int steps = 1000;
        bool bDirectionsSame = false;

        TrafficNode current = _from;
        List<TrafficNode> ns = new List<TrafficNode>();
        current.m_SearchID = ms_searchIndex;
        current.m_DistTraveled = 0.0f;
        current.m_PreviousNav = null;
        while (current != null && (steps -= 1) > 0)
        {
            ns.Clear();
            foreach (TrafficNode tn in current.m_Next)
            {
                if (tn == null || (_nodeValid != null && !_nodeValid(tn)))
                    continue;

                // The goal test runs before the distance check, so a matching node just beyond
                // _maxDist is still found if its parent was within range. _from itself is never
                // tested.
                if (_search(tn))
                {
                    tn.m_PreviousNav = current;
                    destFound = tn;
                    steps = 0;
                    break;
                }
                else
                {
                    float distToPrev = (tn.transform.position - current.transform.position).magnitude;
                    float tnDistTraveled = current.m_DistTraveled + distToPrev;

                    if (tn.m_SearchID != ms_searchIndex || tn.m_DistTraveled > tnDistTraveled)
                    {
                        if (tnDistTraveled < _maxDist)
                        {
                            tn.m_DistTraveled = tnDistTraveled;
                            tn.m_SearchID = ms_searchIndex;
                            tn.m_DistToTarget = 0;
                            tn.m_PreviousNav = current;
                            queue.Add(tn);
                        }
                    }
                }
            }

            if (queue.numberOfItems == 0)
            {
                current = null;
            }
            else
            {
                current = queue.Remove();
            }
        }

        // bDirectionsSame is always false here, so the walk back ends only at _from's null
        // back-pointer; the result runs from _from to the found node inclusive.
        if (destFound != null)
        {
            current = destFound;
            int ctime = 0;
            while (ctime++ < 500)
            {
                path.Add(current);
                if (current.m_PreviousNav == null ||
                    (current == _from && bDirectionsSame != false && ctime > 1))
                {
                    path.Reverse();
                    return path;
                }
                current = current.m_PreviousNav;
            }
        }
        // Also reached when nothing matches within range, so callers get null after the error log.
        Debug.LogError("failed CAR nav");
        return null;
    }

    /// <summary>
    /// Relies on the alignment Awake sets up between m_Next and m_Edges; a node not in m_Next gives
    /// null.
    /// </summary>
    internal TrafficEdge GetEdgeTo(TrafficNode _node2)
    {
        for (int i = 0; i < m_Next.Count; i++)
        {
            if (_node2 == m_Next[i])
            {
                return m_Edges[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Follows an unbranched forward chain of up to four nodes, this one included, and reports
    /// whether any of them has a door. A branch, a dead end, or a destroyed node (tested through
    /// Unity's bool conversion) gives false, but a door on the branching node itself still counts.
    /// </summary>
    internal bool CheckForDoor()
    {
        TrafficNode curTN = this;
        int count = 0;
        while (curTN && count++ < 4)
        {
            if (curTN.m_Door != null)
            {
                return true;
            }
            if (curTN.m_Next != null && curTN.m_Next.Count > 1)
            {
                return false;
            }
            if (curTN.m_Next != null && curTN.m_Next.Count > 0)
            {
                curTN = curTN.m_Next[0];
            }
            else
            {
                return false;
            }
        }
        return false;
    }
}
