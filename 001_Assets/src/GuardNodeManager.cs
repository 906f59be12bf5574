/*
 * Lazily created singleton that keeps GuardNodes in a spatial grid for radius queries and picks
 * the most wanted unguarded node for a group.
 */
using UnityEngine;
using System.Collections.Generic;
public class GuardNodeManager
{
    static private GuardNodeManager _ptr;

    private SpatialGrid<GuardNode> m_SpatialGrid;

    /// <summary>
    /// Builds a square grid of _size by _size cells, each _cellSize wide. It then has one scene
    /// node run GetGuardPoints, which assigns every GuardPoint in the scene to its nearest node.
    /// </summary>
    public GuardNodeManager(int _size, float _cellSize)
    {
        m_SpatialGrid = new SpatialGrid<GuardNode>(_size, _size,
            _cellSize,
            new Vector3(_size * 0.5f, 0f, _size * 0.5f));

        GuardNode aPoint = Object.FindObjectOfType<GuardNode>();

        if (aPoint != null)
        {
            aPoint.GetGuardPoints();
        }
    }

    static public GuardNodeManager Get()
    {
        if (_ptr == null)
        {
            // The first Get builds a 120 by 120 grid of 50-unit cells.
            _ptr = new GuardNodeManager(120, 50f);
        }
        return _ptr;
    }

    public void Add(GuardNode gn)
    {
        m_SpatialGrid.Add(gn, false);
    }

    public void Remove(GuardNode gn)
    {
        m_SpatialGrid.Remove(gn, false);
    }

    public List<GuardNode> FindGuardNodes(Vector3 _pos, float _radius)
    {
        return m_SpatialGrid.Find(
            _pos,
            0f,
            _radius,
            null);
    }

    /// <summary>
    /// Returns the unguarded node with the highest desire above zero, or null. Nodes of another
    /// group have desire 0 and can never win the strict comparison. Desires of 0, 2.5 and 1 pick
    /// the second node.
    /// </summary>
    public GuardNode FindBestGuardNode(Vector3 _pos, float _radius, GroupID id)
    {
        GuardNode retNode = null;

        float bestDesire = 0f;

        List<GuardNode> nodes = FindGuardNodes(_pos, _radius);

        for (int i = 0; i < nodes.Count; ++i)
        {
            if (!nodes[i].IsGuarded())
            {
                float desire = nodes[i].GetGuardDesire(id);
                if (desire > bestDesire)
                {
                    retNode = nodes[i];
                    bestDesire = desire;
                }
            }
        }
        
        return retNode;
    }
}
