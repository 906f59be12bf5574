/*
 * Builds CoverNode objects next to walls and obstacles found by physics raycasts, and removes them
 * again for an area. RecalcCoverArea walks every whole-unit cell of an XZ box and calls CoverGenAt
 * from high above each cell. CoverGenAt finds the floor, probes the four axis directions for a
 * wall, and sorts each spot by whether its left, right and upper sides are blocked. It then snaps
 * the spot onto the NavMesh and allocates a node through CoverManager. FindSideEdge, FloorIsFlat,
 * DblSidedRayCast and CheckNavigation are the probes it relies on, and the static debug flag turns
 * on extra drawing and logging in several of them. New nodes are then registered either in the
 * passed SpatialGrid or in CoverManager's own spatial index and group lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoverGen
{
    /// <summary>
    /// When true, FindSideEdge, FloorIsFlat and parts of CoverGenAt draw their rays and log
    /// rejections. It is separate from the _debug parameters, which in CoverGenAt also decide
    /// whether nodes are created at all.
    /// </summary>
    public static bool debug = false;
    /// <summary>
    /// The four horizontal axis directions +X, -X, +Z and -Z that CoverGenAt probes from each floor
    /// point; its loop indexes exactly these four entries.
    /// </summary>
    static Vector3[] dirs = new Vector3[]
    {
        new Vector3(1,0,0),
        new Vector3(-1,0,0),
        new Vector3(0,0,1),
        new Vector3(0,0,-1),        
    };

    /// <summary>
    /// Casts forward over _len and, on a miss, casts back from the far end toward _pos, so a
    /// surface is reported whether it faces the origin or the far end. Unity raycasts do not report
    /// colliders they start inside, nor back faces of mesh colliders by default, and the reverse
    /// ray picks those up. On a reverse hit, _hit describes the surface nearest the far end.
    /// </summary>
    public static bool DblSidedRayCast(
        Vector3 _pos,
        Vector3 _dir,
        out RaycastHit _hit,
        float _len,
        int _layers,
        bool debug = false
        )
    {
        bool hit = Physics.Raycast(_pos, _dir, out _hit, _len, _layers);
        if (!hit)
        {
            // Same length as the forward ray, so the two rays together cover exactly the segment
            // from _pos to _pos + _dir * _len.
            hit = Physics.Raycast(_pos + _dir * _len, -_dir, out _hit, _len, _layers);
        }

        if (debug)
        {
            if (hit)
            {
                VelleZo.DrawGizmoLine(_pos, _hit.point, Color.green, DebugLineType.Cover);
            }
            else
            {
                VelleZo.DrawGizmoLine(_pos, _pos + _dir * _len, Color.red, DebugLineType.Cover);
            }
        }
        return hit;
    }

    // fillfill graph
    public static void FloodFill(CoverNode _cn, int _id)
    {
        // Depth-first walk that stamps _id on _cn and on every node reachable through m_NearTemp
        // links. Only neighbours still at m_GroupIndex -1 are entered, so nodes must be reset to
        // -1 before grouping, and already-labelled nodes stop the walk. Recursion depth grows with
        // the size of the connected group.
        _cn.m_GroupIndex = _id;
        foreach (CoverNodeConnection c in _cn.m_NearTemp)
        {
            CoverNode other = c.m_Other;
            if (other.m_GroupIndex == -1)
            {
                float dist = (_cn.transform.position - other.transform.position).magnitude;
                // Links longer than 30 units are only logged; the walk still follows them.
                if (dist > 30.0f) UnityEngine.Debug.LogError("floodfill: suspicious distance between " + _cn.m_CoverID + " and " + other.m_CoverID + " dist " + dist);
                FloodFill(other, _id);
            }
        }
    }

    public static void RemoveDisconnectedNodes(ref List<CoverNode> _cnodes)
    {
    }

    public static void ConnectNodeGroups(ref List<CoverNode> _cnodes, ref SpatialGrid<CoverNode> _grid)
    {
    }


    // for the point get the distance to the nearest CoverNode of group
    public static float GetDistToNearestToGroup(Vector3 _pos, int _group)
    {
        // Linear scan over every node in the group; an empty group returns float.MaxValue.
        List<CoverNode> nodesList = CoverManager.Get().GetGroup(_group);
        float nearestDist = float.MaxValue;
        foreach (CoverNode _cn in nodesList)
        {
            float dist = (_cn.transform.position - _pos).magnitude;
            if (dist < nearestDist)
            {
                nearestDist = dist;
            }
        }
        return nearestDist;
    }

    static float PathLength(NavMeshPath path)
    {
        // Sums the straight distances between consecutive corners. prev starts at the first
        // corner, so the first iteration adds zero. Example: corners (0,0,0), (3,0,0), (3,0,4)
        // give 0 + 3 + 4 = 7. The path needs at least one corner.
        float lng = 0.0f;

        Vector3 prev = path.corners[0];
        foreach (Vector3 current in path.corners)
        {
            float d = (current - prev).magnitude;
            lng += d;
            prev = current;
        }

        return lng;
    }

    private static int OffsetToQuadrant(ref Vector3 delta)
    {
        // Maps the XZ direction of delta to one of four 90-degree sectors starting at +X. Atan2
        // gives (-π, π], negative angles are shifted into [0, 2π), and scaling by 2/π turns that
        // into [0, 4). Examples: (0,0,1) gives π/2 and sector 1, (-1,0,0) gives π and sector 2,
        // (0,0,-1) gives 3π/2 and sector 3.
        float angle = Mathf.Atan2(delta.z, delta.x);

        if (angle < 0.0f)
        {
            angle += Mathf.PI * 2.0f;
        }

        angle *= 2.0f / Mathf.PI;
        int idx = (int)angle;
        // Masking with 3 folds a value of exactly 4, which float rounding of an angle near 2π can
        // produce, back to sector 0.
        idx = idx & 0x3;

        return idx;
    }


    /// <summary>
    /// Scans downward from source one floor level at a time and returns the CoverNodes created
    /// there. Each pass drops a ray onto _layersFloor and then, for each of the four dirs, looks
    /// for a wall about a metre away at heightOff above the floor. It rejects spots with overhangs,
    /// sloped tops, uneven floor or no nearby NavMesh, and otherwise allocates a node facing the
    /// wall. When _debug is true the checks and drawing still run but no node is allocated.
    /// </summary>
    static public List<CoverNode> CoverGenAt            (
            Vector3 source,
            int _layers,
            int _layersFloor,
            GameObject root,
            string name,
            bool runtime,
            List<CoverNode> _coverListNearby,
            bool _debug = true,
            float _distFromEdge = 0.3f,
            SpatialGridB<Component> _spatialGridGraphNodes = null
        )
    {
        List<CoverNode> _outCoverList = new List<CoverNode>();

        // Logs a marker when source lies within 0.5 units horizontally of a fixed point; nothing
        // else reads debugPoint.
        Vector3 debugPoint = source - new Vector3(657.5f, 11f, 456.5f);
        debugPoint.y = 0;
        if (debugPoint.magnitude < 0.5f)
        {
            Debug.Log("debug me");
        }
        // Switches on extra logging for one candidate; further down it is set for each accepted
        // wall hit from that hit's distance to a second fixed point.
        bool debugDebug = false;

        // Set once any direction at the current floor level produced a node, a duplicate or a
        // failed navigation check; it stops the search for lower levels.
        bool gotHit = false;
        // Used twice: as the height above the floor at which the wall probes start, and as how far
        // in front of the wall the node is placed.
        float heightOff = 0.5f;

        // Each iteration handles one floor level. If nothing at that level sets gotHit, the source
        // moves 2 units below that floor to find the next surface down. The loop ends once a floor
        // ray misses.
        while (true)
        {
            RaycastHit hitFloor;
            if (Physics.Raycast(source, -Vector3.up, out hitFloor, 400.0f, _layersFloor))
            {
                if (_debug)
                {
                    VelleZo.DrawGizmoLine(source, hitFloor.point, Color.red, DebugLineType.Cover);
                }

                Vector3 offset = Vector3.up * heightOff;
                // All four directions are tried at each level, so one floor point can yield up to
                // four nodes.
                for (int i = 0; i < 4; ++i)
                {
                    RaycastHit hitRayCast;
                    RaycastHit tempHit;

                    Vector3 newOrigin = hitFloor.point + offset;
                    bool yes = Physics.Raycast(newOrigin, dirs[i], out hitRayCast, 1.0f, _layers);
                    if(_debug)
                    {
                        VelleZo.DrawGizmoLine(newOrigin, newOrigin + dirs[i], yes ? Color.green : Color.red, DebugLineType.Cover);           
                    }
                    if(yes)
                    {
                        if(debug)
                        {
                            Debug.Log(" hit wall " + hitRayCast.transform + " norm " + hitRayCast.normal, hitRayCast.transform.gameObject);
                        }

                        // do a reverse check, see the angle between the back of the hit object and the ray. if its quite large. then test on the left and right of it
                        float dot = Vector3.Dot(-hitRayCast.normal, dirs[i]);
                        // dot is the cosine between the ray and the inward surface normal. Below
                        // 0.2 (about 78 degrees off) the ray is grazing the surface, so it is
                        // retried 1 cm to each side.
                        if(dot<0.2f)
                        {
                            // pp is dirs[i] rotated 90 degrees in the XZ plane; for example,
                            // (1,0,0) becomes (0,0,1).
                            Vector3 pp = new Vector3(-dirs[i].z,0,dirs[i].x);
                            yes = Physics.Raycast(newOrigin + (pp*0.01f), dirs[i], out hitRayCast, 1.0f, _layers);
                            if(!yes)
                            {
                                yes = Physics.Raycast(newOrigin - (pp * 0.01f), dirs[i], out hitRayCast, 1.0f, _layers);
                                // The origin is moved by -pp * 0.01 however that second retry
                                // ends, and the later checks start from the moved origin.
                                newOrigin -= (pp * 0.01f);
                            }
                            else
                            {
                                newOrigin += (pp * 0.01f);    
                            }
                        }
                    }
                    else
                    {
                        // if we didn't hit, do the ray cast again slightly further (for a surface like a box that is flush to the ground, it wont hit first time, but if we nudge to the right)
                        // for e.g  xm1875_room_substance_container_6 and xm1875_room_substance_container_2
                        newOrigin = hitFloor.point + offset;
                        // The retry is 5 cm longer than the first ray.
                        yes = Physics.Raycast(newOrigin, dirs[i], out hitRayCast, 1.05f, _layers);
                    }

                    // With no wall straight ahead, this looks for the end of a wall beside the
                    // probe. Cover is only considered when the ray one metre to the side misses
                    // but the one half a metre to the side hits.
                    if (!yes)
                    {
                        //only create the cover if theres an edge to the right or left
                        Vector3 perp = new Vector3(-dirs[i].z, 0, dirs[i].x);
                        bool hitLeft = Physics.Raycast(newOrigin + perp, dirs[i], out hitRayCast, 1.0f, _layers);
                        if (!hitLeft)
                        {
                            yes = Physics.Raycast(newOrigin + perp * 0.5f, dirs[i], out hitRayCast, 1.0f, _layers);

                            // if the wall is pointing backwards it must be a squashed back fence. we should ignore this see xm1875_structure_public_toilet_block_2 (2259, 32, 282.5)
                            Vector3 normal = hitRayCast.normal;
                            // Casts from 5 cm behind the hit surface outward along its normal for
                            // 10 cm. Hitting any collider on that short segment drops the
                            // candidate.
                            bool hit_normal_into_wall = Physics.Raycast(hitRayCast.point - normal * 0.05f, normal, out tempHit, 0.1f, _layers);
                            if(hit_normal_into_wall)
                            {
                                yes = false;
                            }
                            else
                            {
                                if(_debug)
                                {
                                    if(!yes)
                                        VelleZo.DrawGizmoLine(newOrigin + perp * 0.5f, newOrigin + perp * 0.5f + dirs[i], Color.red, DebugLineType.Cover);
                                    else
                                        VelleZo.DrawGizmoLine(newOrigin + perp * 0.5f, newOrigin + perp * 0.5f + dirs[i], Color.green, DebugLineType.Cover);
                                }

                                if (yes)
                                {
                                    // align to the edge
                                    float sizeL = FindSideEdge(hitRayCast.point + normal, -normal, perp, 0.1f, 10);
                                    float sizeR = FindSideEdge(hitRayCast.point + normal, -normal, -perp, 0.1f, 10);

                                    // sizeL and sizeR measure how far the surface continues to
                                    // each side of the half-metre hit, sampled 1 unit out from it;
                                    // each is 0 when no end is found within 1 unit.
                                    float sizeC = (sizeL + sizeR) * 0.5f;

                                    // The shift equals 0.5 + (sizeL - sizeR) / 2, which centres
                                    // the origin on the measured stretch of surface. Example:
                                    // sizeL 0.3 and sizeR 0.5 give 0.5 - 0.4 + 0.3 = 0.4, which is
                                    // midway between the ends at +0.3 and -0.5 from the hit.
                                    newOrigin += perp * (0.5f - sizeC + sizeL);

                                    // Recast from the centred origin; its result decides whether
                                    // this direction goes on.
                                    yes = Physics.Raycast(newOrigin, dirs[i], out hitRayCast, 1.0f, _layers);

                                    if(_debug)
                                    {
                                        VelleZo.DrawGizmoCircle(newOrigin, 0.05f);
                                    }
                                }
                            }
                        }
                    }

                    BreakableProp breakable = null;
                    // The BreakableProp is looked for on the hit collider, then on each parent up
                    // to the root, then on the owner of a DamageReciever on the collider. The
                    // first one found is stored on the node.
                    if (yes)
                    {
                        // find a breakable component, either on the object
                        breakable = hitRayCast.collider.GetComponent<BreakableProp>();
                        Transform rootTest = hitRayCast.collider.transform.parent;
                        // if we've hit a door then ignore it
                        if (hitRayCast.collider.GetComponent<Rigidbody>() != null && rootTest != null)
                        {
                            // A hit collider that has a Rigidbody and whose direct parent carries
                            // a Door skips this direction entirely.
                            if(rootTest.GetComponent<Door>() != null)
                            {
                                // continue if the thing we hit was a door
                                continue;
                            }
                        }

                        // or on some parent, go through all parents, either one has a Breakable Component or are we at the root
                        while (breakable == null && rootTest != null)
                        {
                            // rootTest starts at the collider's parent, so the collider's own
                            // object is only checked by the GetComponent call above.
                            breakable = rootTest.GetComponent<BreakableProp>();
                            rootTest = rootTest.parent;
                        }

                        // finally: some breakables have damage recievers
                        if (breakable == null)
                        {
                            DamageReciever dr = hitRayCast.collider.GetComponent<DamageReciever>();

                            if(dr != null)
                            {
                                breakable = dr.m_Owner.GetComponent<BreakableProp>();
                            }
                        }
                    }

                    if(debug)
                    {
                        if(yes)
                        {
                            Vector3 n = hitRayCast.normal;
                            // Logs walls whose normal has a vertical part above 0.3, that is,
                            // tilted more than about 17 degrees from vertical.
                            if(Mathf.Abs(n.y)>0.3f)
                            {
                                Debug.LogError("covergenfail: normal.y >0.3" + hitRayCast.normal.y);
                            }   
                        }
                    }

                    // A wall hit only becomes a candidate when nothing lies within 2 units above
                    // the origin and nothing lies within 2 units in front of the hit surface along
                    // its normal. The 0.001 offset keeps that second ray from starting on the
                    // surface itself.
                    if (yes &&
                        !Physics.Raycast(newOrigin, Vector3.up, out tempHit, 2.0f, _layers) &&
                        !Physics.Raycast(hitRayCast.point + hitRayCast.normal * 0.001f, hitRayCast.normal, out tempHit, 2.0f, _layers))
                    {
                        // Verbose logging for this candidate is enabled only within 5 units
                        // horizontally of a fixed point.
                        Vector3 dbg = hitFloor.point - new Vector3(971.3f, -16.0f, -4.52f);
                        dbg.y = 0;
                        if (dbg.magnitude < 5.0f)
                        {
                            debugDebug = true;
                            Debug.LogError(" Debug Cover node gen at " + hitFloor.point);
                        }
                        else
                        {
                            debugDebug = false;
                        }

                        // mult is the outward wall normal, and perpRight is that normal turned 90
                        // degrees in XZ; a normal of (0,0,-1) gives perpRight (1,0,0).
                        Vector3 mult = hitRayCast.normal;
                        Vector3 perpRight = new Vector3(-mult.z, 0, hitRayCast.normal.x);
                        // The side probes start one perpRight to each side and 0.2 out from the
                        // wall, then cast 2 units back into it; a hit means the wall continues on
                        // that side. upp does the same 1.25 above the origin, which tells high
                        // cover from low cover.
                        bool leftt = DblSidedRayCast(newOrigin + perpRight + mult * 0.2f, -mult, out RaycastHit leftt2, 2.0f, _layers, false);
                        bool rightt = DblSidedRayCast(newOrigin - perpRight + mult * 0.2f, -mult, out RaycastHit rightt2, 2.0f, _layers, false);
                        bool upp = DblSidedRayCast(newOrigin + Vector3.up * 1.25f, -mult, out RaycastHit upp2, 2.0f, _layers, debug);

                        if (upp)
                        {
                            // When the upper wall point lies more than 0.45 units horizontally
                            // from the lower one, the top slopes or steps back and the direction
                            // is dropped. Example: a lower hit at x 10 and an upper hit at x 10.6
                            // differ by 0.6 and are rejected.
                            Vector3 diffV = upp2.point - hitRayCast.point;
                            diffV.y = 0;
                            if (diffV.magnitude > 0.45f)
                            {
                                if(debug || debugDebug)
                                {
                                    if(debug)
                                        VelleZo.DrawGizmoLine(upp2.point, hitRayCast.point, Color.yellow, DebugLineType.Cover);

                                    Debug.LogError(" cover fail because of sloped/offset collision at the top of high cover" + diffV + " size " + diffV.magnitude);
                                }
                                continue;
                            }
                        }

                        if(_debug)
                        {                                       

                            if (leftt)
                            {
                                VelleZo.DrawGizmoLine(newOrigin + perpRight + hitRayCast.normal * 0.1f, leftt2.point, Color.red, DebugLineType.Cover);
                            }
                            if (rightt)
                            {
                                VelleZo.DrawGizmoLine(newOrigin - perpRight + hitRayCast.normal * 0.1f, rightt2.point, Color.blue, DebugLineType.Cover);
                            }
                        }

                        // For high cover with both sides blocked at foot level, the side probes
                        // are repeated 1.1 units higher, so only blocking at that height counts as
                        // a covered side.
                        if (leftt)
                        {
                            if (rightt)
                            {
                                if (upp)
                                {
                                    leftt = DblSidedRayCast(newOrigin + perpRight + mult * 0.2f + Vector3.up * 1.1f, -mult, out leftt2, 2.0f, _layers, false);
                                    rightt = DblSidedRayCast(newOrigin - perpRight + mult * 0.2f + Vector3.up * 1.1f, -mult, out rightt2, 2.0f, _layers, false);
                                }
                            }
                        }

                        // A side that found no wall gets a second chance: a 2-unit ray along the
                        // wall from the origin. Hitting a crossing wall there also counts as
                        // covered.
                        if (!leftt)
                        {
                            leftt = DblSidedRayCast(newOrigin, perpRight, out RaycastHit leftt3, 2.0f, _layers, false);
                            if (_debug)
                            {
                                if (leftt)
                                {
                                    VelleZo.DrawGizmoLine(newOrigin, leftt3.point, Color.red, DebugLineType.Cover);
                                }
                            }
                        }
                        if (!rightt)
                        {
                            rightt = DblSidedRayCast(newOrigin, -perpRight, out RaycastHit rightt3, 2.0f, _layers, false);
                            if (_debug)
                            {
                                if (rightt)
                                {
                                    VelleZo.DrawGizmoLine(newOrigin, rightt3.point, Color.blue, DebugLineType.Cover);
                                }
                            }
                        }

                        // covered on both sides and above: check the wall is still there half a metre out from it
                        if (leftt)
                        {
                            if (rightt)
                            {
                                if (upp)
                                {
                                    // High cover that is closed on both sides must still have a
                                    // surface within 0.7 units when probed back from a point 0.5
                                    // out and 0.5 up; otherwise the direction is skipped.
                                    Vector3 point = hitRayCast.point + mult * 0.5f;
                                    point.y += 0.5f;
                                    if (!Physics.Raycast(point, -hitRayCast.normal, out tempHit, 0.7f, _layers))
                                    {
                                        if (_debug)
                                            VelleZo.DrawGizmoLine(point, point + hitRayCast.normal, Color.yellow, DebugLineType.Cover);
                                        continue;
                                    }
                                    else if (_debug)
                                        VelleZo.DrawGizmoLine(point, point + hitRayCast.normal, Color.red, DebugLineType.Cover);
                                }
                            }
                        }

                        // The floor 0.5 units out from the wall must lie within 1 unit of the
                        // level found by the first floor ray.
                        bool isFlat = FloorIsFlat(hitRayCast.point + mult * 0.5f, hitFloor.point.y);

                        if (isFlat)
                        {
                            // we hit either left, right or both functions, set the stepout appropriately
                            Vector3 stepout = Vector3.zero;
                            // For an open side, edgeL is the distance along the wall to where it
                            // ends, and stepout sits _distFromEdge short of that end, 0.5 out from
                            // the wall. Example: an edge 0.7 away with _distFromEdge 0.3 gives 0.4
                            // along perpRight. When both sides are open, the !rightt result
                            // replaces the !leftt one.
                            float edgeL = 0.0f;
                            Vector3 vUp = Vector3.zero;
                            // For high cover, the edge search runs one unit higher.
                            if (upp)
                                vUp = Vector3.up;
                            if (!leftt)
                            {
                                edgeL = FindSideEdge(hitRayCast.point + mult + vUp, -mult, perpRight, 0.1f, 10);
                                stepout = hitRayCast.point + mult * heightOff + perpRight * (edgeL - _distFromEdge);
                            }
                            if (!rightt)
                            {
                                edgeL = FindSideEdge(hitRayCast.point + mult + vUp, -mult, -perpRight, 0.1f, 10);
                                stepout = hitRayCast.point + mult * heightOff - perpRight * (edgeL - _distFromEdge);
                            }
                            if (leftt)
                            {
                                if (rightt)
                                {
                                    stepout = hitRayCast.point + mult * heightOff;
                                }
                            }

                            if(_debug)
                            {
                                if (!leftt)
                                {
                                    VelleZo.DrawGizmoLine(stepout, stepout + perpRight, Color.magenta, DebugLineType.Cover);
                                }
                                if (!rightt)
                                {
                                    VelleZo.DrawGizmoLine(stepout, stepout - perpRight, Color.magenta, DebugLineType.Cover);
                                }
                                if (!upp)
                                {
                                    VelleZo.DrawGizmoLine(hitRayCast.point + mult, hitRayCast.point - mult, Color.cyan, DebugLineType.Cover);
                                }
                            }

                            Vector3 stepoutInputPoint = stepout; // this is the input point before we align to the navmesh
                            // stepout is only used for high cover with at least one open side. Low
                            // cover and cover closed on both sides start from the point 0.5
                            // straight out from the wall hit.
                            if (!upp || (rightt && leftt))
                            {
                                stepoutInputPoint = hitRayCast.point + mult * heightOff;
                            }

                            // Lowering by heightOff brings the point back to about floor level,
                            // since the wall was probed heightOff above the floor; the NavMesh is
                            // then sampled within 1 unit.
                            Vector3 sourceNav = stepoutInputPoint - heightOff * Vector3.up;

                            if (!NavMesh.SamplePosition(sourceNav, out NavMeshHit hitNavY, 1.0f, 0xFFFF))
                            {
                                if(_debug)
                                {
                                    VelleZo.DrawGizmoCircle(sourceNav, 0.1f);
                                }
                                if (debugDebug)
                                {
                                    Debug.LogError(" no navmesh nearby");
                                }
                                // No NavMesh near that point drops only this direction.
                                continue;
                            }

                            // we've got a point that we know is within X units of the navmesh
                            sourceNav = hitNavY.position;

                            // if this is dodgy, discard it, we dont want to place covernodes in the middle of a wall, see xm1875_structure_disco_1/2 for example of the problem
                            if (Mathf.Abs(hitNavY.position.x - stepoutInputPoint.x) > 0.3f || Mathf.Abs(hitNavY.position.z - stepoutInputPoint.z) > 0.3f)
                            {
                                // Reached when the NavMesh point lies more than 0.3 units from the
                                // input in X or Z, for example an input x of 5.0 snapped to 5.4;
                                // such a spot is dropped.
                                if(_debug)
                                {
                                    VelleZo.DrawGizmoLine(hitNavY.position, sourceNav, Color.yellow, DebugLineType.Cover);
                                    VelleZo.DrawGizmoCircle(sourceNav, 0.1f);
                                }
                                if (debug || debugDebug)
                                {
                                    Debug.LogError(" fail hitnav x " + hitNavY.position.x + " , " + stepoutInputPoint.x + " z " + hitNavY.position.z + " " + stepoutInputPoint.z);
                                }
                                continue;
                            }
                            else if (_debug)
                            {
                                VelleZo.DrawGizmoLine(hitNavY.position, sourceNav, Color.green, DebugLineType.Cover);
                                VelleZo.DrawGizmoCircle(sourceNav, 0.1f);
                            }

                            Vector3 hsv = sourceNav;

                            // project to the floor to see how high it is from the floor there                                        
                            if (Physics.Raycast(hsv + Vector3.up * 1.0f, -Vector3.up, out RaycastHit hitTemp, 2.0f, _layersFloor))
                            {
                                // Given a floor hit from 1 unit above to 1 unit below the NavMesh
                                // point, a second ray over all _layers checks for something above
                                // the floor. A gap over 0.1 between the two hits aborts the
                                // remaining directions at this level; otherwise the height snaps
                                // to the floor hit. If this second ray misses, the NavMesh height
                                // is kept.
                                if (Physics.Raycast(hsv + Vector3.up * 1.0f, -Vector3.up, out RaycastHit hitTempCar, 2.0f, _layers))
                                {
                                    // something other than the floor is in the way, e.g. a car skirt
                                    if (Mathf.Abs(hitTempCar.point.y - hitTemp.point.y) > 0.1f)
                                    {
                                        if(debug || debugDebug)
                                        {
                                            Debug.LogError("fail cover because second find floor with more layers found something in the way");
                                        }
                                        // break leaves the direction loop without setting gotHit,
                                        // so the next lower level is still searched; the
                                        // missing-floor case below does the same.
                                        break;
                                    }
                                    else
                                    {
                                        sourceNav.y = hitTemp.point.y;
                                    }
                                }
                            }
                            else
                            {
                                if(debug || debugDebug)
                                {
                                    Debug.LogError("fail cover because didnt find the floor after the project back from the wall");
                                }
                                break;
                            }

                            if(debug)
                            {
                                VelleZo.DrawGizmoLine(hitRayCast.point, sourceNav, Color.magenta, DebugLineType.Cover);
                            }

                            // The duplicate test only runs in runtime mode. An existing node from
                            // _coverListNearby within 0.1 units stops creation but still counts as
                            // a hit for this level.
                            bool trueFound = false;
                            if (runtime)
                            {
                                if (_coverListNearby != null)
                                {
                                    foreach (CoverNode _cn in _coverListNearby)
                                    {
                                        Vector3 distCov = sourceNav - _cn.transform.position;
                                        if (distCov.magnitude < 0.1f)
                                        {
                                            trueFound = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (_spatialGridGraphNodes != null)
                            {
                                // A spot that cannot reach any nearby graph node or off-mesh link
                                // ends the whole scan: gotHit is set and the direction loop exits,
                                // so no lower level is tried either.
                                if (!CheckNavigation(sourceNav, _spatialGridGraphNodes, _debug, debugDebug))
                                {
                                    gotHit = true;
                                    break;
                                }
                            }

                            if (!_debug && !trueFound)
                            {
                                if (debugDebug)
                                {
                                    Debug.Log(" generate cover at " + sourceNav + " hitLeft " + leftt + " hitRight " + rightt + " hitAbove " + upp);
                                }

                                CoverNode _cn = CoverManager.Get().AllocCover();
                                _cn.transform.position = sourceNav;
                                _cn.m_Breakable = breakable;

                                // if runtime we need to register this with the breakable for tripwires and throwinpropability
                                if (runtime)
                                {
                                    if (breakable != null)
                                    {
                                        breakable.AddCoverNode(_cn.m_CoverID);   
                                    }
                                }

                                // An open side sets the matching flag and a step-out point one
                                // perpRight away from the node; an open left probe gives the RIGHT
                                // flag. When both sides are open, both flags are set and the LEFT
                                // step-out is kept because it is assigned last.
                                if (!leftt)
                                {
                                    _cn.m_StepOut = _cn.transform.position + perpRight;
                                    _cn.m_CoverFlags |= (int)CoverFlags.RIGHT;
                                }
                                if (!rightt)
                                {
                                    _cn.m_CoverFlags |= (int)CoverFlags.LEFT;
                                    _cn.m_StepOut = _cn.transform.position - perpRight;
                                }

                                // No wall at 1.25 units means half-height cover. High cover with
                                // an open side becomes wall cover, and high cover closed on both
                                // sides is marked as not half height.
                                if (!upp)
                                {
                                    _cn.SetHalfHeight(true);
                                }
                                else if (!leftt || !rightt || !upp)
                                {
                                    _cn.SetWallCover(true);
                                }
                                else
                                {
                                    _cn.SetHalfHeight(false);
                                }

                                // The node faces horizontally into the wall, and its right axis
                                // comes from that facing and world up.
                                Vector3 back = -hitRayCast.normal;
                                back.y = 0;
                                back.Normalize();
                                _cn.transform.forward = back;

                                _cn.transform.right = -Vector3.Cross(back, Vector3.up);
                                _cn.transform.right.Normalize();

                                _cn.Init();
                                _outCoverList.Add(_cn);
                            }
                            else
                            {
                                if (debugDebug)
                                {
                                    Debug.LogError(" found dupe");
                                }
                            }

                            // Also set for duplicates and in debug runs, so any candidate that
                            // passes all checks stops the descent to lower levels.
                            gotHit = true;
                        }
                    }
                    else if (_debug)
                    {
                        RaycastHit hitRayCastTest;
                        // In debug runs, a miss draws a ray from 4 units behind the origin toward
                        // it.
                        if (Physics.Raycast(newOrigin - dirs[i] * 4.0f, dirs[i], out hitRayCastTest, 4.0f, _layers))
                        {
                            VelleZo.DrawGizmoLine(newOrigin - dirs[i] * 4.0f, hitRayCastTest.point, Color.magenta, DebugLineType.Cover);
                        }
                    }
                }


                // With no result at this level, the next pass casts from 2 units below this floor,
                // which skips this surface and looks for one beneath it.
                if (gotHit)
                    break;


                // bump it down to see another level
                source.y = hitFloor.point.y - 2.0f;
            }
            else // if we've failed to hit then leave the loop
            {
                break;
            }
        }

        return _outCoverList;
    }

    /// <summary>
    /// Accepts a spot when it has a complete NavMesh path to its nearest graph node or off-mesh
    /// link, trying them nearest first. The search radius grows through 25, 50, 75, 100 and 125
    /// until something is found; with nothing within 125, the spot is accepted anyway. Off-mesh
    /// links are tried at their own position and then at their end transform. false is returned
    /// only when every item found is unreachable.
    /// </summary>
    static bool CheckNavigation(Vector3 cnPos, SpatialGridB<Component> _spatialGraphNodes, bool _debug, bool _debugLog)
    {
        // just check it can reach a major edge (graphnode or onmeshlink)

        // find the nearest graphnodes or offmeshlink
        float search = 25.0f;

        List<UnityEngine.Component> nearestNodes = null;
        do
        {
            nearestNodes = _spatialGraphNodes.Find(cnPos, 0.0f, search, null);
            search += 25.0f;
        }
        while ((nearestNodes == null || nearestNodes.Count == 0) && search < 150.0f);

        if(nearestNodes == null || nearestNodes.Count == 0)
        {
            if (_debug)
            {
                VelleZo.DrawGizmoCircle(cnPos, 0.35f);
            }
            if (_debugLog)
            {
                Debug.LogError(" no nearby GraphNodes");
            }
            return true;
        }

        // sort this so the closest node is first
        nearestNodes.Sort(delegate (Component p1, Component p2)
        {
            // The comparer recomputes both distances on each comparison.
            float p1toCN = (p1.transform.position - cnPos).magnitude;
            float p2toCN = (p2.transform.position - cnPos).magnitude;
            return p1toCN.CompareTo(p2toCN);
        });

        // for each one
        for (int i = 0; i < nearestNodes.Count; i++)
        {
            // create a path and see if it's got any from cnPos to the graphNode
            NavMeshPath path = new NavMeshPath();
            Vector3 nearPos = nearestNodes[i].transform.position;
            // The path is computed to the component's own position. For an off-mesh link, nearPos
            // then switches to its start only for the debug line.
            NavMesh.CalculatePath(cnPos, nearPos, 0x0FFFFFFF, path);
            if (nearestNodes[i] is OffMeshLink)
            {
                nearPos = (nearestNodes[i] as OffMeshLink).startTransform.position;
            }

            if(path.status == NavMeshPathStatus.PathComplete) // we've found one
            {
                if(_debug)
                {
                    VelleZo.DrawGizmoLine(cnPos, nearPos, Color.green, DebugLineType.Cover);
                }
                if(_debugLog)
                {
                    Debug.LogError("CheckNavigation: found navigation to  "+Utils.fullname(nearestNodes[i].transform));
                }
                return true;
            }
            else
            {
                // if its an offmeshlink, test the opposite side of the offmeshlink
                if(nearestNodes[i] is OffMeshLink)
                {
                    // After a failed path, an off-mesh link is retried against its end transform.
                    nearPos = (nearestNodes[i] as OffMeshLink).endTransform.position; // start <-> end
                    NavMesh.CalculatePath(cnPos, nearPos, 0x0FFFFFFF, path);
                    if(path.status == NavMeshPathStatus.PathComplete) // we've found one
                    {
                        if(_debug)
                        {
                            VelleZo.DrawGizmoLine(cnPos, nearPos, Color.green, DebugLineType.Cover);
                        }
                        if(_debugLog)
                        {
                            Debug.LogError("CheckNavigation: found navigation to OffmeshLink " + Utils.fullname((nearestNodes[i] as OffMeshLink).endTransform));
                        }
                        return true;
                    }
                    else
                    {
                        if (_debugLog)
                        {
                            Debug.LogError("CheckNavigation: failed to nav to both sides of OffmeshLink " + Utils.fullname(nearestNodes[i].transform));
                        }
                    }
                }
                else
                {
                    if (_debugLog)
                    {
                        Debug.LogError("CheckNavigation: failed to nav graphnode " + nearestNodes[i]);
                    }
                }

                if (_debug)
                {
                    VelleZo.DrawGizmoLine(cnPos, nearestNodes[i].transform.position, Color.red, DebugLineType.Cover);
                }
            }
        }

        // fail. dont create a covernode
        if (_debugLog)
        {
            Debug.LogError("CheckNavigation: failed to nav to graphnodes and OffMeshLinks");
        }
        return false;
    }

    static public void Bake(
            float _x,
            float _z,
            float _size,
            List<CoverNode> outNodes,
            bool _debug = true,
            float _edgeDist = 0.3f
        )
    {
    }

    /// <summary>
    /// Steps from _pos along _perp in _stepSize increments, casting 2 units along _dir at each
    /// step; the first miss marks the end of the surface. It then refines once, restarting from the
    /// last hitting point with a tenth of the step, and returns the coarse offset plus that refined
    /// offset. If all _count steps hit, that call returns 0. With the 0.1 steps used here the
    /// search reaches 1 unit, and refinement stops after one level because 0.01 is below 0.09.
    /// </summary>
    public static float FindSideEdge(Vector3 _pos, Vector3 _dir, Vector3 _perp, float _stepSize, int _count)
    {
        // The layer mask is rebuilt from layer names on every call.
        int _layers = (1 << LayerMaskSafe.NameToLayer("Cover")) | (1 << LayerMaskSafe.NameToLayer("Default")) | (1 << LayerMaskSafe.NameToLayer("Scenery")) | (1 << LayerMaskSafe.NameToLayer("Ground")) | (1 << LayerMaskSafe.NameToLayer("GroundScenery")) | (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled"));

        float offSum = 0.0f;
        Vector3 pointPrev = _pos;
        for (int i = 0; i < _count; i++)
        {
            pointPrev = _pos;

            _pos += _perp * _stepSize;
            offSum += _stepSize;
            if (!Physics.Raycast(_pos, _dir, out RaycastHit hitRayCast, 2.0f, _layers))
            {
                if (debug)
                {
                    VelleZo.DrawGizmoLine(_pos, _pos + _dir * 2.0f, Color.green, DebugLineType.Cover);
                }

                // preserve the old step size and recalc within this range
                // yes it could use more iterations but i want this to be fast, so just 2 tests max
                if (_stepSize > 0.09f)
                {
                    offSum += FindSideEdge(pointPrev, _dir, _perp, _stepSize * 0.1f, _count); // no point having more than 10 steps
                }

                return offSum;
            }
            else
            {
                if (debug)
                {
                    VelleZo.DrawGizmoLine(_pos - _dir * offSum, hitRayCast.point, Color.red, DebugLineType.Cover);
                }
            }
        }

        return 0.0f;
    }

    /// <summary>
    /// Drops four rays from points 0.25 units to ±X and ±Z of _pos. The floor counts as flat only
    /// if all four hit within 300 units and each hit is less than 1 unit above or below _floor.
    /// Example: with _floor 10, hits at 10.2, 9.9, 10.8 and 10.0 are flat; a hit at 11.1 is not.
    /// </summary>
    public static bool FloorIsFlat(Vector3 _pos, float _floor)
    {
        bool isItFlat = false;
        int _layers = (1 << LayerMaskSafe.NameToLayer("Cover")) | (1 << LayerMaskSafe.NameToLayer("Default")) | (1 << LayerMaskSafe.NameToLayer("Scenery")) | (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled")) | (1 << LayerMaskSafe.NameToLayer("Ground")) | (1 << LayerMaskSafe.NameToLayer("GroundScenery"));

        if (Physics.Raycast(_pos + new Vector3(0.25f, 0, 0), -Vector3.up, out RaycastHit cast1, 300.0f, _layers) &&
             Physics.Raycast(_pos + new Vector3(-0.25f, 0, 0), -Vector3.up, out RaycastHit cast2, 300.0f, _layers) &&
             Physics.Raycast(_pos + new Vector3(0, 0, 0.25f), -Vector3.up, out RaycastHit cast3, 300.0f, _layers) &&
             Physics.Raycast(_pos + new Vector3(0, 0, -0.25f), -Vector3.up, out RaycastHit cast4, 300.0f, _layers))
        {
            if (debug)
            {
                VelleZo.DrawGizmoLine(_pos + new Vector3(0.25f, 0, 0), cast1.point, Color.red, DebugLineType.Cover);
                VelleZo.DrawGizmoLine(_pos + new Vector3(-0.25f, 0, 0), cast2.point, Color.green, DebugLineType.Cover);
                VelleZo.DrawGizmoLine(_pos + new Vector3(0, 0, 0.25f), cast3.point, Color.blue, DebugLineType.Cover);
                VelleZo.DrawGizmoLine(_pos + new Vector3(0, 0, -0.25f), cast4.point, Color.cyan, DebugLineType.Cover);
            }

            if (Mathf.Abs(cast1.point.y - _floor) < 1.0f)
            {
                if (Mathf.Abs(cast2.point.y - _floor) < 1.0f)
                {
                    if (Mathf.Abs(cast3.point.y - _floor) < 1.0f)
                    {
                        if (Mathf.Abs(cast4.point.y - _floor) < 1.0f)
                        {
                            isItFlat = true;
                        }
                    }
                }
            }
        }

        return isItFlat;
    }

    // given a transform, find the min and the max world bounds for all child colliders
    static public void CalcBounds(GameObject _t, ref Vector3 min, ref Vector3 max)
    {
        // min and max are only ever widened, so callers must seed them before the call.
        // GetComponentsInChildren also returns the object's own collider, which counts it twice
        // without changing the result.
        Collider myCol = null;
        if ((myCol = _t.GetComponent<Collider>()) != null)
        {
            min = Vector3.Min(min, myCol.bounds.min);
            max = Vector3.Max(max, myCol.bounds.max);
        }

        Collider[] allColliders = _t.GetComponentsInChildren<Collider>();
        foreach (Collider t in allColliders)
        {
            min = Vector3.Min(min, t.bounds.min);
            max = Vector3.Max(max, t.bounds.max);
        }
    }

    static public void RecalcCoverAreaEditor()
    {
    }

    // remove the existing cover nodes within min/max from the grid and the cover manager
    public static void DeleteCoverArea(
    Vector3 min, 
    Vector3 max, 
    bool _connect, 
    ref SpatialGrid<CoverNode> grid
    )
    {
        // round up down
        float minX = Mathf.Floor(min.x);
        float minZ = Mathf.Floor(min.z);
        float maxX = Mathf.Ceil(max.x);
        float maxZ = Mathf.Ceil(max.z);
        min.x = minX;
        min.z = minZ;
        max.x = maxX;
        max.z = maxZ;
        // min and max are widened outward to whole units in X and Z; for example,
        // (2.3,0,5.7)-(4.1,3,8.2) becomes (2,0,5)-(5,3,9). The query radius is the
        // centre-to-corner distance, here about 2.92, so it encloses the whole box.
        Vector3 median = (min + max) * 0.5f;
        float distance = (max - median).magnitude;

        // Nothing is removed unless _connect is true. The grid query selects too many nodes, and
        // the Bounds test, stretched 50 units up and down, keeps only nodes inside the box's X and
        // Z range.
        if (_connect)
        {
            float startTime = RealTime.time;
            // Delete unused nodes
            List<CoverNode> list = grid.Find(median, 0.0f, distance, null);

            // deleting only the nodes in the bounds
            List<CoverNode> deleteList = new List<CoverNode>();
            Bounds bounds = new Bounds();
            bounds.SetMinMax(min - Vector3.up * 50.0f, max + Vector3.up * 50.0f); // up/down 50m
            foreach (CoverNode _cn in list)
            {
                if (bounds.Contains(_cn.transform.position))
                {
                    deleteList.Add(_cn);
                    // Nodes are taken out of the grid and out of CoverManager's m_CoverNodes list;
                    // nothing here destroys them.
                    grid.Remove(_cn, false);
                }
            }
            foreach (CoverNode _cn in deleteList)
            {
                CoverManager.Get().m_CoverNodes.Remove(_cn);
            }

            float deleteTime = RealTime.time - startTime;
            Debug.Log("\t\tdelete old nodes and any connections " + deleteTime + " deleted " + deleteList.Count);
        }
    }

    /// <summary>
    /// Regenerates cover for a box. Existing nodes around it are collected for the duplicate test,
    /// and CoverGenAt runs from 80 units above max.y at every whole-unit cell. New nodes go to
    /// outList, and then either into grid plus ConnectNodeGroups (with _connect) or into
    /// CoverManager.m_Spatial plus GroupNodes. Existing nodes are not removed here.
    /// </summary>
    static public void RecalcCoverArea(
            Vector3 min,
            Vector3 max,
            bool _connect,
            ref SpatialGrid<CoverNode> grid,
            ref List<CoverNode> outList,
            float _distFromEdge
        )
    {
        int cameraLayerMask = (1 << LayerMaskSafe.NameToLayer("Cover")) | (1 << LayerMaskSafe.NameToLayer("Default")) | (1 << LayerMaskSafe.NameToLayer("Scenery")) | (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled")) | (1 << LayerMaskSafe.NameToLayer("Ground")) | (1 << LayerMaskSafe.NameToLayer("GroundScenery"));
        int cameraLayerMaskFloor = (1 << LayerMaskSafe.NameToLayer("Ground")) | (1 << LayerMaskSafe.NameToLayer("GroundScenery"));
        GameObject goTest = GameObject.Find("AutoGenCoverNodes");

        // round up down to get it to integer reoslution
        float minX = Mathf.Floor(min.x);
        float minZ = Mathf.Floor(min.z);
        float maxX = Mathf.Ceil(max.x);
        float maxZ = Mathf.Ceil(max.z);
        min.x = minX;
        min.z = minZ;
        max.x = maxX;
        max.z = maxZ;
        Vector3 median = (min + max) * 0.5f;
        float distance = (max - median).magnitude;

        List<CoverNode> allnodes;
        if(_connect)
        {
            // With _connect, the duplicate list comes from the passed grid; otherwise it comes
            // from CoverManager.m_Spatial.
            allnodes = grid.Find(median, 0.0f, distance, null);
        }
        else
        {
            allnodes = CoverManager.m_Spatial.Find(median, 0.0f, distance, null);
        }

        List<CoverNode> result = new List<CoverNode>();

        float scanTime = RealTime.time;
        //
        // create new nodes
        //
        for (float x = minX; x <= maxX; x++)
        {
            // Both bounds are inclusive, so X from 2 to 5 gives four columns; the +0.51 puts each
            // ray just past the centre of its cell.
            for (float z = minZ; z <= maxZ; z++)
            {
                Vector3 source = new Vector3(x + 0.51f, max.y + 80.0f, z + 0.51f);
                // runtime is true so nearby duplicates are skipped, _debug is false so nodes are
                // created, and no graph-node grid is passed so CheckNavigation does not run.
                List<CoverNode> newNodes = CoverGenAt(source, cameraLayerMask, cameraLayerMaskFloor, goTest, "dynamic CN ", true, allnodes, false, _distFromEdge);
                result.AddRange(newNodes);
                outList.AddRange(newNodes);
            }
        }
        float scanEnd = RealTime.time - scanTime;
        Debug.Log("\t\tScan Map, creating new nodes " + scanEnd + " created " + result.Count);
        scanTime = RealTime.time;

        //
        // connect / manage list
        //
        if (_connect)
        {
            // create a world grid for adjacancy and moving
            foreach (CoverNode _cn in result)
            {
                grid.Add(_cn, false);
            }
            ConnectNodeGroups(ref result, ref grid);
        }
        else
        {
            // just update the manager, the adjacancy info will be set completely in a bit
            foreach (CoverNode _cn in result)
            {
                CoverManager.m_Spatial.Add(_cn, false);
            }
            CoverManager.Get().GroupNodes(result);
        }
        scanEnd = RealTime.time - scanTime;
    }
}
