using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A guard post: groups the nearest GuardPoints and reports how much a given faction wants it
/// filled.
/// </summary>
public class GuardNode : MonoBehaviour, IPosition
{
    // If less that zero the guard will never leave, otherwise he will return on spawn time.
    public float m_GuardTime = -1f;

    // How long this node must be empty before a guard looks for it
    public float m_UnguardedTime = 0f;
    private float m_LastTimeGuarded = 0f;

    public List<GuardPoint> m_GuardPoints = new List<GuardPoint>();

    public float m_Bribeamount = 0.0f;
    public Door m_Door;
    public Door m_Door2;
    public bool m_TutorialGuard = false; // This is for the tutorial. So that the first enemy you meet is super easy to kill.

    [Tooltip("This is for the tutorial. So that the first enemy you meet is super easy to kill.")]
    public float m_DamageRecievedMultiplier = 1.0f; // This is for the tutorial. So that the first enemy you meet is super easy to kill.

    GroupID m_Group;

    public bool BribablePosition
    {
        get
        {
            return m_Bribeamount > 0f;
        }
    }

    void Start()
    {
        GuardNodeManager.Get().Add(this);
        // Player-owned tiles are treated as Corporate territory for guarding.
        m_Group = TileMap.Get().GetGroup(transform.position);
        if (m_Group == GroupID.Resistance)
        {
            m_Group = GroupID.Corporate;
        }
    }

    public float GetGuardDesire(GroupID groupid)
    {
        if (m_Group != groupid)
        {
            return 0f;
        }
        if (IsGuarded())
        {
            return 0;
        }
        // Seconds past the unguarded threshold. For example, last guarded at 10, threshold 5, now
        // 20 gives 5.
        return Mathf.Max(0, Time.time - m_LastTimeGuarded - m_UnguardedTime);
    }

    void Update()
    {
        IsGuarded();
    }

    // The manager outlives the scene, so a destroyed node leaves its grid.
    void OnDestroy()
    {
        GuardNodeManager.Get().Remove(this);
    }

    public bool IsGuarded()
    {
        for(int i =0; i < m_GuardPoints.Count; i++)
        {
            if (m_GuardPoints[i].GetGuard() != null)
            {
                m_LastTimeGuarded = Time.time;
                return true;
            }
        }
        return false;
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

    public GuardPoint AssignGuardToPoint(AIEntity aie)
    {
        GuardPoint retPoint = FindEmptyGuardPoint();
        if (retPoint != null)
        {
            retPoint.SetGuard(aie);
        }
        return retPoint;
    }

    GuardPoint FindEmptyGuardPoint()
    {
        for (int i = 0; i < m_GuardPoints.Count; ++i)
        {
            if (m_GuardPoints[i].GetGuard() == null)
            {
                return m_GuardPoints[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Rebuilds the assignments for all nodes in the scene, not just this one. Each point joins its
    /// single nearest node, so a point is never shared.
    /// </summary>
    public void GetGuardPoints()
    {
        m_GuardPoints.Clear();
        GuardPoint[] guardPoints = (GuardPoint[])(Object.FindObjectsOfType(typeof(GuardPoint)));
        GuardNode[] guardNodes = (GuardNode[])(Object.FindObjectsOfType(typeof(GuardNode)));

        for (int i = 0; i < guardNodes.Length; ++i)
        {
            guardNodes[i].m_GuardPoints.Clear();
        }

        for (int i = 0; i < guardPoints.Length; ++i)
        {
            // The large sentinel means any real node is closer.
            float dist = 1e14f; // dist to other nodes.
            GuardNode node = null;
            for (int j = 0; j < guardNodes.Length; ++j)
            {
                float testDist = (guardPoints[i].transform.position - guardNodes[j].transform.position).magnitude;
                if (testDist < dist)
                {
                    dist = testDist;
                    node = guardNodes[j];
                }
            }

            if (node != null)
            {
                node.m_GuardPoints.Add(guardPoints[i]);
            }
        }                
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position + transform.up, "GuardPointIcon.png",true);
    }
}
