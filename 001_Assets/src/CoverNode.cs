/*
 * Represents cover points for AI: each CoverNode holds bit flags describing its cover, a transform
 * giving position and facing, and the AIEntity currently using it. Connections come in two forms,
 * one holding a live CoverNode reference and one holding the other node's integer ID and optional
 * path for serialization. Nodes register with CoverManager's groups and spatial index, and are
 * taken out or put back as an attached BreakableProp is destroyed or repaired. NavigateFlanking
 * runs a best-first search over CoverManager connections, penalising routes near last-seen
 * enemies, and returns the route in walking order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CoverNodeConnection
{
    /// <summary>
    /// Excluded from serialization, so after loading only m_NavDist survives; the ID-based
    /// CoverNodeConnectionSerialize form carries the link instead.
    /// </summary>
    [NonSerialized]
    public CoverNode        m_Other;
    [SerializeField]
    public float            m_NavDist;

    public CoverNodeConnection(CoverNode _other, float _dist)
    {
        m_Other = _other;
        m_NavDist = _dist;
    }
}

[Serializable]
public class CoverNodeConnectionSerialize
{
    [SerializeField]
    public int          m_OtherID;
    [SerializeField]
    public float        m_NavDist;
    [HideInInspector]
    public Vector3 []    m_Path;


    public CoverNodeConnectionSerialize( CoverNode _other, float _dist )
    {
        m_OtherID = _other.m_CoverID;
        m_NavDist = _dist;
    }

    public CoverNodeConnectionSerialize(int _other, float _dist)
    {
        m_OtherID = _other;
        m_NavDist = _dist;
    }
    public CoverNodeConnectionSerialize(int _other, float _dist,Vector3[] _path)
    {
        m_OtherID = _other;
        m_NavDist = _dist;
        m_Path = _path;
    }
}

[Serializable]
public class CoverNode : IPosition, IScore
{
    /// <summary>
    /// CopyFrom keeps this node's own bits under this mask and takes every other bit from the
    /// source.
    /// </summary>
    const int kCopyKeepFlagsMask = 0x0200000F;

    public bool             m_Valid = true;

    public int              m_CoverFlags;
	public float			m_NavDist;
	public float			m_DistToTarget;
	public int				m_SearchID;
    public int              m_GroupIndex;
    public CoverNode        m_PreviousNav;
    public BreakableProp    m_Breakable;
    public FakeTransform    transform;

    /// <summary>
    /// Incremented once per NavigateFlanking call; a node whose m_SearchID differs is treated as
    /// unreached in the current search, so per-node search fields never need clearing.
    /// </summary>
    public static int ms_searchIndex;

    public bool isFake
    {
        get
        {
            return (m_CoverFlags & (int)CoverFlags.FAKE) != 0;
        }
    }


    public Vector3 GetPos()
    { 
        return transform.position;
    }

	public float SqrDistToPoint(ref Vector3 _point)
	{
	    Vector3 delta = _point - GetPos();

        return delta.sqrMagnitude;
    }

    /// <summary>
    /// Cost so far plus remaining straight-line distance, both filled in by NavigateFlanking.
    /// </summary>
    public float GetScore()
    {
        return m_DistToTarget + m_NavDist;
    }

    [NonSerialized]
    public List<CoverNodeConnection>    m_NearTemp;
    [NonSerialized]
    public AIEntity                     m_InUse;

    public int                          m_CoverID;

  
    public Vector3 m_StepOut
    {
        get
        {
            
            // Half-height cover steps out in place; otherwise the step-out is 0.75 units to the
            // node's left for LEFT cover, or to its right, e.g. position (0,0,0) with right
            // (1,0,0) and LEFT set gives (-0.75,0,0).
            if ((m_CoverFlags & (int)CoverFlags.HALFHEIGHT) != 0)
                return transform.position;
            else if ((m_CoverFlags & (int)CoverFlags.LEFT) != 0)
                return transform.position- transform.right*0.75f;
                else
                    return transform.position + transform.right * 0.75f;
                
        }
        set
        {

        }
    }

    public void CopyFrom(CoverNode _other )
    {
        transform = _other.transform;
        // Example: this node has 0x1 and the source has 0x30|0x2, giving 0x30|FAKE|0x1, so the low
        // masked bits stay with the copy.
        m_CoverFlags =  (_other.m_CoverFlags & ~kCopyKeepFlagsMask) | (int)CoverFlags.FAKE | (m_CoverFlags & kCopyKeepFlagsMask);
        m_StepOut = _other.m_StepOut;
        m_Valid = _other.m_Valid;
        
    }

    internal void CopyFrom(FakeTransform _fakeTrans, Vector3 sopos, bool _valid, int flags)
    {
        this.transform = _fakeTrans;
        m_StepOut = sopos;
        m_Valid = _valid;
        m_CoverFlags = flags;
    }

    public bool IsHalfHeight()
	{
		return (m_CoverFlags & (int)CoverFlags.HALFHEIGHT) != 0;
	}

    public bool IsPlayerOnly()
    {
        // True when none of LEFT, RIGHT or HALFHEIGHT is set, e.g. a node with only WALL set.
        return (m_CoverFlags & ((int)CoverFlags.LEFT|(int)CoverFlags.RIGHT|(int)CoverFlags.HALFHEIGHT)) == 0;
    }

    public bool IsLeftCover()
    {
        return (m_CoverFlags & (int)CoverFlags.LEFT) != 0;
    }

    public bool IsRightCover()
    {
        return (m_CoverFlags & (int)CoverFlags.RIGHT) != 0;
    }

	public void SetHalfHeight(bool _flag)
	{
		if(_flag)
		{
			m_CoverFlags |= (int)CoverFlags.HALFHEIGHT;
		}
		else
		{
			m_CoverFlags &= ~(int)CoverFlags.HALFHEIGHT;
		}
	}

    public void SetWallCover(bool _flag)
    {
        if (_flag)
        {
            m_CoverFlags |= (int)CoverFlags.WALL;
        }
        else
        {
            m_CoverFlags &= ~(int)CoverFlags.WALL;
        }
    }

    public void SetUser(AIEntity _user)
    {
        // The previous user is released first, and its CoverNode is cleared only if it still
        // points here; then the new user is linked both ways, with an error logged if it already
        // held another node.
        if(m_InUse != null)
        {
            m_InUse.Log("Set Cover Node null ");
            if(m_InUse.m_CoverNode==this)
                m_InUse.CoverNode = null;
            else
                Debug.LogErrorFormat("CoverNode({0}) current user's cover node is {1} ", m_CoverID, CoverNodeToString(m_InUse.m_CoverNode) );
        }

        m_InUse = _user;

        if(_user != null)
        {
            m_InUse.Log("Set Cover Valid ");
            if(_user.m_CoverNode != null)
            {
                Debug.LogError(string.Empty + _user + " was " + _user.m_CoverNode );
            }
            _user.CoverNode = this;
        }
    }

    public Vector3 CalcBestCoverDir( Vector3 _sourceDir )
    {
        Vector3 bestCoverDir = transform.right;

        // Full-height left cover faces -right, full-height right cover keeps right, and any other
        // node flips to -right only when _sourceDir has a negative dot with right.
        if (IsHalfHeight() == false && IsLeftCover() == true )
        {
            bestCoverDir = -bestCoverDir;
        }
        else if (IsHalfHeight() == false && IsRightCover() == true)
        {

        }
        else
        {
            float dot = Vector3.Dot(transform.right, _sourceDir);

            if (dot < 0)
                bestCoverDir = -bestCoverDir;
        }
        return bestCoverDir;
    }

    public void BreakableRepaired()
    {
        // Undoes the 10-unit lift from BreakableDestroyed and registers the node again; m_Valid
        // stays false until BreakableEnabled sets it.
        transform.position -= Vector3.up * 10;
        CoverManager.Get().AddCoverNodeToGroup(this);
        CoverManager.m_Spatial.Add(this);
        this.m_Valid = false;
        m_Breakable = null;
    }
    public void BreakableDestroyed()
    {
        // Removes the node from the manager and spatial index, evicts any current user, and lifts
        // it 10 units up.
        CoverManager.Get().Remove(this);
        CoverManager.m_Spatial.Remove(this);
        this.m_Valid = false;

        if(m_InUse != null ) // AI using that cover are messing themselves at disaster
            m_InUse.ChangeCoverNode(null, false);
        
        transform.position += Vector3.up * 10;
        m_Breakable = null;
    }

    public void BreakableEnabled()
    {
        this.m_Valid = true;
    }

	public void Awake()
	{
        CoverManager.Get().AddCoverNodeToGroup(this);
        // Registers with its cover group, then gives the attached breakable this node's ID.
        if (this.m_Breakable != null)
        {
            m_Breakable.AddCoverNode(this.m_CoverID);
        }
	}

	public Vector3 GetStepOutPos()
	{
		return m_StepOut;
	}

    bool IsSecure()
    {
        return TileMap.Get().IsTileSecure(transform.position);
    }

	public void Init()
	{
	}

	public void Start()
	{
	}

    public bool ProvidesCoverFromEnemyAt(Vector3 _pos, out float _ammount)
    {
        Vector3 dirToEnemy = _pos - transform.position;
        dirToEnemy.Normalize();

        // The dot is the cosine between the node's forward and the enemy direction: 1 means
        // straight ahead, and anything above 0 counts as covered.
        float dot = Vector3.Dot(transform.forward, dirToEnemy);
        _ammount = dot;
        if (dot > 0f)
        {
            return true;
        }
        return false;
    }

    public bool ProvidesCoverFromEnemyAt(Vector3 _pos)
    {
        Vector3 dirToEnemy = _pos - transform.position;
        dirToEnemy.Normalize();

        float dot = Vector3.Dot(transform.forward, dirToEnemy);

        if (dot > 0f)
        {
            return true;
        }
        return false;
    }

    public bool ProvidesGoodCoverFromEnemyAt(Vector3 _pos)
    {
        Vector3 dirToEnemy = _pos - transform.position;
        dirToEnemy.Normalize();

        float dot = Vector3.Dot(transform.forward, dirToEnemy);

        // A dot above 0.4 means the enemy is within about 66 degrees of the node's forward.
        if (dot > 0.4f)
        {
            return true;
        }
        return false;
    }

    public bool CanShootEnemyFromStepOut(Vector3 _targetPos, float _range)
    {
        Vector3 dir = _targetPos - m_StepOut;
        dir.Normalize();

        RaycastHit hit;
        // Cover holds when the ray from one unit above the shooting point hits nothing in range or
        // hits an object with a NavMeshAgent; any other hit blocks the shot.
        if (IsHalfHeight())
        {
            dir = _targetPos - (transform.position + Vector3.up);
            dir.Normalize();
            if (Physics.Raycast(transform.position + Vector3.up, dir, out hit, _range))
            {
                if (hit.transform.GetComponent<NavMeshAgent>() == null)
                {
                    return false;
                }
            }
        }
        else
        {
            if (Physics.Raycast(m_StepOut + Vector3.up, dir, out hit, _range))
            {
                if (hit.transform.GetComponent<NavMeshAgent>() == null)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public static List<CoverNode> NavigateFlanking(CoverNode _start, CoverNode _destNode, float _avoidRadius, GroupID _group)
    {
        var list = new List<CoverNode>();

        if (_start == _destNode)
        {
            list.Add(_start);
            return list;
        }

        // Routes never cross between secure and non-secure tiles, so a mismatch returns null
        // rather than an empty list.
        if (_start.IsSecure() != _destNode.IsSecure())
            return null;

		ms_searchIndex++;

		BinaryHeapM<CoverNode> 	openList = new BinaryHeapM<CoverNode>(500);

		Vector3 targetPos = _destNode.transform.position;


		openList.Clear();

		// Caps the search at 999 expansions.
		int count = 1000;
		CoverNode q = _start;
		q.m_SearchID = ms_searchIndex;
		q.m_NavDist = 0;

		q.m_DistToTarget = (_destNode.transform.position - q.transform.position).magnitude;


        // Last-seen enemy positions the faction reports around the start node, used below to
        // reject or penalise neighbours.
        List<LastSeenInfo> avoidList = FactionManager.GetFaction(_group).GetLastSeenNearestEnemyPositionList(_start.transform.position, 50f, 180);

        float sqrMagToTarget = (_start.transform.position - targetPos).magnitude;

        bool needSecure = _destNode.IsSecure();

        float maxRetreat = AIWorld.Get().m_FlankingMaxRetreatDistance;

        bool isComplete = false;

        float lineParam = 0f;

		while (!isComplete && q != _destNode && q != null && --count > 0 )
		{
            List<CoverNodeConnection> nodes = CoverManager.Get().GetConnected(q.m_GroupIndex, q.transform.position, 20.0f, true, true );

            foreach (CoverNodeConnection conn in nodes)
			{
				CoverNode neighb = conn.m_Other;

				if (neighb == null )
					continue;

                // Reaching any node in the destination's group ends the search at once, before the
                // distance, secure and enemy checks.
                if (neighb == _destNode || neighb.m_GroupIndex == _destNode.m_GroupIndex )
				{
					neighb.m_PreviousNav = q;
					q = neighb;
                    isComplete = true;
                    break;
				}

                // Connections longer than the 20-unit query radius are ignored.
                if (conn.m_NavDist > 20)
                    continue;

                // check distance to target, don't allow nodes too far away 
                Vector3 delta = neighb.transform.position - targetPos;

                // Bounds retreat: with the start 30 from the target and a max retreat of 10,
                // neighbours more than 40 from the target are skipped.
                if (delta.magnitude > sqrMagToTarget + maxRetreat )
                    continue;

                //make sure secure state is unchanged
                if (neighb.IsSecure() != needSecure)
                    continue;

                bool avoid = false;

                float newDist = conn.m_NavDist;

				// Enemy checks run only the first time a node is reached in this search. A node
				// near an enemy or its line is rejected, running near the start-enemy line triples
				// the cost, and poor cover multiplies it by 5 and stops checking further enemies.
				if (neighb.m_SearchID != ms_searchIndex)
				{
                    for (int i = 0; i < avoidList.Count; ++i )
					{
						//Try to avoid enemy pos
                        delta = avoidList[i].m_LastSeenPos - neighb.transform.position;
                        if (delta.magnitude < _avoidRadius)
						{
							avoid = true;
							break;
						}

						//Avoid area around enemy pos
                        float dist = Utils.DistToLineXZ(neighb.transform.position, q.transform.position, avoidList[i].m_LastSeenPos, ref lineParam);
						if (dist < _avoidRadius)
						{
							avoid = true;
							break;
						}

                        dist = Utils.DistToLineXZ(avoidList[i].m_LastSeenPos, _start.transform.position, neighb.transform.position, ref lineParam);
						if (dist < _avoidRadius*2) 
						{
							newDist*=3f;
						}

                        //Factor in how ok the cover is that this is dist away from enemy
                        if (neighb.ProvidesGoodCoverFromEnemyAt(avoidList[i].m_LastSeenPos) == false)
						{
							newDist*=5;
							break;
						}
					}
				}

                // bias long cover connections
                newDist *= newDist;


                // The squared step makes one long hop dearer than several short ones: an 8-unit
                // hop costs 64, two 4-unit hops 32.
                float newTotal = q.m_NavDist + newDist; // new total is cover to cover dist with pen vs flanking target, plus distance from start to current spot on route

				if (!avoid)
				{
                    // A neighbour is (re)queued when first reached or when this route to it is
                    // cheaper, and its back-link then points to q.
                    if (neighb.m_SearchID != ms_searchIndex || neighb.m_NavDist > newTotal )
					{
                        neighb.m_NavDist = newTotal;
						neighb.m_SearchID = ms_searchIndex;
						neighb.m_DistToTarget = (targetPos - neighb.transform.position).magnitude;
                        neighb.m_PreviousNav = q;
						openList.Add(neighb);
					}
				}
            }
            if (!isComplete)
            {
                // An empty open list sets q to null, which ends the loop and makes the method
                // return null.
                if (openList.numberOfItems == 0)
                {
                    q = null;
                }
                else
                {
                    q = openList.Remove();
                }
            }
        }

        if(isComplete)
        {
            // The route is built from the end back, so the final node goes in first.
            list.Add(q);

            while(true)
            {
                // add betweek connections

                if (q.m_PreviousNav != null && q.m_PreviousNav != _start )
                {
                    // For each step it adds the node of the previous node's group nearest to q,
                    // not the previous node itself.
                    CoverNode inBetween = CoverManager.GetNodeNearestToGroup(q.transform.position, q.m_PreviousNav.m_GroupIndex);
                    list.Add(inBetween);
                }
      

                // The start node is never added; the list is reversed so it runs from near the
                // start to the destination.
                if (q.m_PreviousNav == _start || q.m_PreviousNav == null )
                {
                    // rever nodes in list so its in 'walking' order

                    list.Reverse();

                    return list;
                }
                q = q.m_PreviousNav;
                
            }
        }


        return null;

    }


    public static string CoverNodeToString( CoverNode _coverNode )
    {
        return _coverNode != null ? _coverNode.m_CoverID.ToString() : "null";
    }

}
