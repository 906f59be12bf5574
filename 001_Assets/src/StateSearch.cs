/*
 * Sends an AI on a walking search across the graph-node network. Starting from the nearest node,
 * it repeatedly picks a node that has not been checked for a minute and shares the secure flag of
 * the start tile, stamps it as checked and walks to a random point in it. Each completed walk
 * triggers the next pick, so the route is driven from OnChildComplete, and only the server chooses
 * nodes. The search ends through ForceStop when time runs out or no node is found, or when
 * Update's own 100-second countdown expires; investigation messages replace it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateSearch : State
{
	float m_Timer;

    float m_EndTime;

    GraphNode m_Node;
    GoToPoint m_LastGoto;

    bool m_IsSecure = false;

    public StateSearch(AIEntity _owner, float _howLong = 100.0f) : base(_owner.transform, false, 0.0f)
    {
        // The secure flag of the starting tile is fixed for the whole search and filters every
        // later node.
        m_IsSecure = TileMap.Get().IsTileSecure( m_Owner.position);

        m_EndTime = Time.timeSinceLevelLoad + _howLong;

        if (NetworkServer.active)
        {
            m_AIEntity.CallRpcIDStateSearch(m_NID, _howLong);
            m_Networked = true;
        }

        m_Layer = StateLayer.MOVEMENT;
        // Separate from m_EndTime. This 100-second countdown only runs in Update while the current
        // walk has no active children.
        m_Timer = 100.0f;
    }

    /// <summary>
    /// Cost callback for SearchNodes: the straight distance, plus 30 for a height change over 2
    /// units, plus 30 more for a node unchecked for over 30 seconds. Example: a node 10 across and
    /// 3 up, last checked 40 seconds ago, costs about 10.4 + 30 + 30 = 70.4.
    /// </summary>
    float ScaleDistanceForSearch( GraphNode _gn, GraphNode _gnPrevious)
    {
        Vector3 diff = (_gn.transform.position - _gnPrevious.transform.position);
        float dist = diff.magnitude;
        if (Mathf.Abs(diff.y) > 2)
        {
            dist += 30;
        }
        if (Time.timeSinceLevelLoad - _gn.m_TimeLastChecked > 30.0f)
        {
            dist += 30;
        }
        return dist;
    }

    void AllocateANewGraphNodeToSearch()
    {
        if (Time.timeSinceLevelLoad > m_EndTime)
        {
            ForceStop();
            return;
        }

        if (m_Node == null)
        {
            UID uid = AIWorld.Get().FindNearestGroup2D(GroupID.GraphNodes, m_Owner.position, 80.0f);
            if (uid == null)
            {
                ForceStop();
                return;
            }

            GraphNode gn = uid.GetComponent<GraphNode>();
            if (gn == null)
            {
                ForceStop();
                return;
            }
            m_Node = gn;
        }

        List<GraphNode> found = GraphNode.SearchNodes(m_Node, 0.0f, 80, (x) => { return (Time.timeSinceLevelLoad - x.m_TimeLastChecked > 60.0f); }, 1, (x) => { return m_IsSecure == x.m_IsSecure; }, ScaleDistanceForSearch);
        if (found == null || found.Count == 0)
        {
            ForceStop();
            return;
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Search Next Graph Node " + found[0] + " age: " + (Time.timeSinceLevelLoad - found[0].m_TimeLastChecked) + " prev node " + m_Node);
        }

        m_Node = found[0];
        // Stamping the node now makes it fail the 60-second filter for any pick during the next
        // minute.
        m_Node.m_TimeLastChecked = Time.timeSinceLevelLoad;

        Vector3 nodePos = m_Node.GetRandomPos();

        m_LastGoto = new GoToPoint(m_Owner, m_AIEntity.m_Locomotion, nodePos, 1.0f, MoveType.WALK, false, true);
        AddChild(m_LastGoto, true);
    }

    public override void OnChildComplete( State _state)
    {
        if (NetworkClient.active && !NetworkServer.active)
        {
            return;
        }

        // Only the walk this state started moves the search on; other completed children are
        // ignored.
        if (_state == m_LastGoto)
        {
            m_LastGoto = null;
            AllocateANewGraphNodeToSearch();
        }
    }

    public override bool HandleMessage(Message _msg)
	{
        if (NetworkClient.active && !NetworkServer.active)
        {
            return true;
        }

        switch (_msg.m_Type)
		{
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY:
			case EventMessageType.ACTION_NEED_TO_INVESTIGATE:
				{
					AIEntity suspect = _msg.m_Cause.GetComponent<AIEntity>();
                    // The body flag is carried into the investigation. Noise and area messages
                    // fall through and are not handled here.
                    ReplaceState(new StateInvestigateSuspect(m_Owner, suspect, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY));
				}
				return true;
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
            case EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA:
            break;
		}
		
		return false;
	}

	public override void OnReplaced(State _state) { }

	public override void OnPush()
	{
        m_AIEntity.ClearAim();

		if (NetworkClient.active && !NetworkServer.active)
        {
			return;
		}

        AllocateANewGraphNodeToSearch();
    }

	protected override void DoPop()
	{
		m_AIEntity.SetAnimTrigger(AIEntity.m_APSuspectExit);
	}

	public override bool OnResume(State _state) { return true; }

	public override bool Update()
	{
		// While the walk still has children running, the countdown below is paused.
		if (m_LastGoto != null && m_LastGoto.HasChildren())
		{
			return true;
		}

		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}

        m_Timer -= Time.deltaTime;
        if (m_Timer < 0.0f)
            return false;

		return true;
	}
}
