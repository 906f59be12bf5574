/*
 * Scores a list of UID targets one at a time by their graph route from a fixed start node, and
 * keeps the highest score. NextItem pops the last entry into m_LastUID. ScoreItem must follow it,
 * since it routes to that entry's GraphNode and passes the target, the path and the path length to
 * the evaluation callback. Once the list is empty, NextItem hands the best target to the done
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeferNavItemGN : IDeferNavItem
{

    public UID m_LastUID = null;
    public GraphNode m_StartNode;
    public List<UID> m_ItemList;
    //ask for a score with a path but get back both for further processing
    public EvalUIDWithPathGN m_EvalCallback;
    //ask for a best result
    public BestFound m_BestFoundCallback;
    public float m_Score;
    public UID m_Best = null;
    public Color m_DebugCol;

    public DeferNavItemGN(GraphNode _startNode, List<UID> _ItemList, EvalUIDWithPathGN _EvalCallback, BestFound _BestFoundCallback, Color _debugCol)
    {
        // Copying the list lets NextItem remove entries without changing the caller's list.
        m_ItemList = new List<UID>(_ItemList);
        m_EvalCallback = _EvalCallback;
        m_BestFoundCallback = _BestFoundCallback;
        m_StartNode = _startNode;
        m_DebugCol = _debugCol;
    }

    public bool HasItem()
    {
        return m_ItemList.Count > 0;
    }

    public bool NextItem(NavMeshAgent _navAgent)
    {
        if (m_ItemList.Count > 0)
        {
            if (m_ItemList != null)
            {
                m_LastUID = m_ItemList[m_ItemList.Count - 1];
            }
            m_ItemList.RemoveAt(m_ItemList.Count - 1);
            VelleZo.DrawLineP(m_StartNode.transform.position + Vector3.up, m_LastUID.transform.position + Vector3.up, Color.yellow, DebugLineType.NavListManager, 0.5f);
            return true;
        }
        else
        {
            // Signal we are done
            m_BestFoundCallback(m_Best);
        }
        return false;
    }

    public bool ScoreItem(NavMeshAgent _navAgent)
    {
        List<GraphNode> path = GraphNode.Navigate(m_StartNode, m_LastUID.GetComponent<GraphNode>());
        if (path != null)
        {
            float fScore = m_EvalCallback(m_LastUID, path, NavListManager.CalcLength(path, m_DebugCol));
            // m_Score starts at 0, so only scores above 0 can set m_Best. With scores 0.5, 2 and
            // 1.5 the target scored 2 wins, and if none beats 0 the done callback gets null.
            if (fScore > m_Score)
            {
                m_Score = fScore;
                m_Best = m_LastUID;
            }
        }
        return true;
    }
}
