/*
 * Picks the best-scoring position from a list, measuring each one either as a NavMesh path from
 * the start position or, with m_UseNav off, as a straight-line distance. NextItem pops the last
 * position into m_LastPos and, in NavMesh mode, starts the agent's path query. ScoreItem then
 * reads that query, returning false while it is still pending and true once the position is
 * settled. When the list is empty, NextItem passes m_Best to the done callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeferNavItemPos : IDeferNavItem
{
    public Vector3 m_LastPos = Vector3.zero;
    public bool m_UseNav;
    public GraphNode m_StartNode;
    public Vector3 m_StartPos;
    public List<Vector3> m_PosList;
    //ask for a score with a path but get back both for further processing
    public EvalPosWithPath m_EvalCallback;
    //ask for a best result
    public BestFoundPos m_BestFoundCallback;
    public float m_Score;
    /// <summary>
    /// Defaults to Vector3.zero, which is what the done callback gets if no score exceeds the
    /// initial 0.
    /// </summary>
    public Vector3 m_Best;
    public Color m_DebugCol;

    public DeferNavItemPos(Vector3 _startPos, List<Vector3> _ItemList, EvalPosWithPath _EvalCallback, BestFoundPos _BestFoundCallback, Color _debugCol, bool _useNav)
    {
        m_PosList = new List<Vector3>(_ItemList);
        m_EvalCallback = _EvalCallback;
        m_BestFoundCallback = _BestFoundCallback;
        m_StartPos = _startPos;
        m_DebugCol = _debugCol;
        m_UseNav = _useNav;
    }

    public bool HasItem()
    {
        return m_PosList.Count > 0;
    }

    public bool NextItem(NavMeshAgent _navAgent)
    {
        if (m_PosList.Count > 0)
        {
            m_LastPos = m_PosList[m_PosList.Count - 1];
            if (m_UseNav)
            {
                // Warping first puts the agent at the start, so the path requested by
                // SetDestination runs from the start position rather than from the agent's current
                // position.
                _navAgent.Warp(m_StartPos);
                _navAgent.SetDestination(m_LastPos);
            }
            m_PosList.RemoveAt(m_PosList.Count - 1);
            VelleZo.DrawLineP(m_StartPos + Vector3.up, m_LastPos + Vector3.up, Color.yellow, DebugLineType.NavListManager, 0.5f);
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
        // If we don't need to use pathfinding do predefined behaviour.
        if (m_UseNav == true)
        {
            if (_navAgent.pathPending)
                return false;
            switch (_navAgent.pathStatus)
            {
                case NavMeshPathStatus.PathPartial:
                case NavMeshPathStatus.PathInvalid:
                    {
                        // Positions that are unreachable or only partly reachable are dropped
                        // without a score but count as handled.
                        return true;
                    }
                case NavMeshPathStatus.PathComplete:
                    {
                        float fScore = m_EvalCallback(m_LastPos, _navAgent.path, NavListManager.CalcLength(_navAgent.path.corners, m_DebugCol));
                        if (fScore > m_Score)
                        {
                            m_Score = fScore;
                            m_Best = m_LastPos;
                        }
                        return true;
                    }
                default:
                    break;
            }
            // Any other status is treated as not ready yet.
            return false;
        }
        else
        {
            // Straight-line distance: a start of (0,0,0) and a position of (3,0,4) give 5. In this
            // mode the callback gets a null path.
            float length = (m_StartPos - m_LastPos).magnitude;
            float fScore = m_EvalCallback(m_LastPos, null, length);
            if (fScore > m_Score)
            {
                m_Score = fScore;
                m_Best = m_LastPos;
            }
            return true;
        }
    }
}
