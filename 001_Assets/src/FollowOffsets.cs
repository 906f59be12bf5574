using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The followers of a patrolling leader, each with the offset from the leader where it walks, so
/// the leader can wait when one falls behind.
/// </summary>
public class FollowOffsets
{
    private Transform m_Leader;
    /// <summary>
    /// True when the offsets turn with the leader (given in its local space).
    /// </summary>
    private bool m_LeaderSpace;
    private List<AIEntity> m_Followers = new List<AIEntity>();
    private List<Vector3> m_Offsets = new List<Vector3>();
    private float m_Nearest;

    public FollowOffsets(Transform _leader, bool _leaderSpace)
    {
        m_Leader = _leader;
        m_LeaderSpace = _leaderSpace;
    }

    public void AddOffset(Vector3 _offset, AIEntity _follower)
    {
        int i = m_Followers.IndexOf(_follower);
        if (i >= 0)
        {
            m_Offsets[i] = _offset;
            return;
        }
        m_Followers.Add(_follower);
        m_Offsets.Add(_offset);
    }

    public bool RemoveFollower(AIEntity _follower)
    {
        int i = m_Followers.IndexOf(_follower);
        if (i < 0)
        {
            return false;
        }
        m_Followers.RemoveAt(i);
        m_Offsets.RemoveAt(i);
        return true;
    }

    private Vector3 Slot(Vector3 _leaderPos, int _i)
    {
        Vector3 offset = m_LeaderSpace ? m_Leader.rotation * m_Offsets[_i] : m_Offsets[_i];
        return _leaderPos + offset;
    }

    /// <summary>
    /// How far the follower furthest from its place around _leaderPos is from it; 0 with no
    /// followers.
    /// </summary>
    public float GetFurthest(Vector3 _leaderPos)
    {
        float furthest = 0f;
        for (int i = 0; i < m_Followers.Count; i++)
        {
            if (m_Followers[i] != null)
            {
                furthest = Mathf.Max(furthest, (m_Followers[i].transform.position - Slot(_leaderPos, i)).magnitude);
            }
        }
        return furthest;
    }

    /// <summary>
    /// Drops the followers that are gone and keeps how far the nearest one is from its place.
    /// </summary>
    public void RecalcNearest()
    {
        m_Nearest = float.MaxValue;
        for (int i = m_Followers.Count - 1; i >= 0; i--)
        {
            if (m_Followers[i] == null)
            {
                m_Followers.RemoveAt(i);
                m_Offsets.RemoveAt(i);
                continue;
            }
            m_Nearest = Mathf.Min(m_Nearest, (m_Followers[i].transform.position - Slot(m_Leader.position, i)).magnitude);
        }
    }

    public void DebugFollowers()
    {
        for (int i = 0; i < m_Followers.Count; i++)
        {
            if (m_Followers[i] != null)
            {
                VelleZo.ScreenLog("ai", m_Leader.name + " follower " + m_Followers[i].name + " offset " + m_Offsets[i] + " dist " + (m_Followers[i].transform.position - Slot(m_Leader.position, i)).magnitude + " nearest " + m_Nearest);
            }
        }
    }
}
