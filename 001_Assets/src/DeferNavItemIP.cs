/*
 * Picks the best-scoring investigation point from a list by routing over the graph from a start
 * node to each point's m_NearestGN. NextItem pops the last point into m_LastUID and ScoreItem
 * scores that point, so each ScoreItem needs a NextItem that returned true before it. Once the
 * list is empty, NextItem passes m_Best to the done callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeferNavItemIP : IDeferNavItem
{
    public InvestigationPoint m_LastUID = null;
    public GraphNode m_StartNode;
    public List<InvestigationPoint> m_ItemList;
    //ask for a score with a path but get back both for further processing
    public EvalUIDWithPathIP m_EvalCallback;
    //ask for a best result
    public BestFoundIP m_BestFoundCallback;
    public float m_Score;
    public InvestigationPoint m_Best = null;
    public Color m_DebugCol;

    public DeferNavItemIP(GraphNode _startNode, List<InvestigationPoint> _ItemList, EvalUIDWithPathIP _EvalCallback, BestFoundIP _BestFoundCallback, Color _debugCol)
    {
        m_ItemList = new List<InvestigationPoint>(_ItemList);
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
        // Points without a nearest graph node, or with no route or an empty one, get no score.
        // They still return true, so the item counts as handled.
        if (m_LastUID.m_NearestGN != null)
        {
            List<GraphNode> path = GraphNode.Navigate(m_StartNode, m_LastUID.m_NearestGN);
            if (path!=null && path.Count>0)
            {
                float path_length = NavListManager.CalcLength(path, m_DebugCol);

                // Offset the Score by how far away the end of the path is
                path_length += (path[path.Count - 1].transform.position - m_LastUID.transform.position).magnitude;

                float fScore = m_EvalCallback(m_LastUID, path, path_length);
                // The test is strictly greater and m_Score starts at 0, so ties keep the earlier
                // point and non-positive scores never become best.
                if (fScore > m_Score)
                {
                    m_Score = fScore;
                    m_Best = m_LastUID;
                }
            }
        }
        
        return true;
    }
}
