/*
 * Picks the best-scoring UID target from a list, measured from a start position either by a
 * NavMesh agent path or, with m_UseNav off, by straight-line distance to the target's transform.
 * NextItem pops the last target into m_LastUID and, in NavMesh mode, starts the agent's path
 * query. ScoreItem scores that target and returns false only while the query is pending or has no
 * recognised status. When the list is empty, NextItem hands m_Best, which is null if nothing
 * scored above 0, to the done callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeferNavItemUID : IDeferNavItem
{
    public UID m_LastUID = null;
    public bool m_UseNav;
    public Vector3 m_StartPos;
    public List<UID> m_ItemList;
    //ask for a score with a path but get back both for further processing
    public EvalUIDWithPath m_EvalCallback;
    //ask for a best result
    public BestFound m_BestFoundCallback;
    public float m_Score;
    public UID m_Best = null;
    public Color m_DebugCol;
    
    public DeferNavItemUID(Vector3 _startPos, List<UID> _ItemList, EvalUIDWithPath _EvalCallback, BestFound _BestFoundCallback, Color _debugCol, bool _useNav)
    {
        // The list is copied, so popping targets leaves the caller's list unchanged; a null list
        // throws here.
        m_ItemList = new List<UID>(_ItemList);
        m_EvalCallback = _EvalCallback;
        m_BestFoundCallback = _BestFoundCallback;
        m_StartPos = _startPos;
        m_DebugCol = _debugCol;
        m_UseNav = _useNav;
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
                if (m_UseNav)
                {
                    // Warping the agent to the start and then setting the target as destination starts
                    // the path query; ScoreItem reads its status.
                    _navAgent.Warp(m_StartPos);
                    _navAgent.SetDestination(m_LastUID.transform.position);
                }
            }
            m_ItemList.RemoveAt(m_ItemList.Count - 1);
            // The yellow line runs from the start to the popped target, with both ends raised one
            // unit on y.
            VelleZo.DrawLineP(m_StartPos + Vector3.up, m_LastUID.transform.position + Vector3.up, Color.yellow, DebugLineType.NavListManager, 0.5f);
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
                        // Partial and invalid paths skip scoring but still return true, so the
                        // target counts as handled and never becomes best.
                        return true;
                    }
                case NavMeshPathStatus.PathComplete:
                    {
                        // The length comes from the path's corner points, so it follows the route
                        // rather than a straight line. The completed NavMeshPath is also passed to
                        // the callback.
                        float fScore = m_EvalCallback(m_LastUID, _navAgent.path, NavListManager.CalcLength(_navAgent.path.corners, m_DebugCol));
                        if (fScore > m_Score)
                        {
                            m_Score = fScore;
                            m_Best = m_LastUID;
                        }
                        return true;
                    }
                default:
                    break;
            }
            return false;
        }
        else
        {
            // Without navigation, the target's straight-line distance from the start is used and
            // the callback gets a null path.
            float length = (m_StartPos - m_LastUID.transform.position).magnitude;
            float fScore = m_EvalCallback(m_LastUID, null, length);
            if (fScore > m_Score)
            {
                m_Score = fScore;
                m_Best = m_LastUID;
            }
            return true;
        }
    }
}
