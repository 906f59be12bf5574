using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lazily created singleton that holds every InvestigationPoint in a spatial grid for radius
/// queries.
/// </summary>
public class InvestigationPointManager
{
    static private InvestigationPointManager _ptr;

    private SpatialGrid<InvestigationPoint> m_SpatialGrid;

    public InvestigationPointManager(int _size, float _cellSize)
    {
        m_SpatialGrid = new SpatialGrid<InvestigationPoint>(_size, _size, _cellSize, Vector3.zero);
    }

    static public InvestigationPointManager Get()
    {
        if (_ptr == null)
        {
            // Same grid as the guard nodes: 120 cells of 50.
            _ptr = new InvestigationPointManager(120, 50f);
        }
        return _ptr;
    }

    public void Add(InvestigationPoint _ip)
    {
        m_SpatialGrid.Add(_ip, false);
    }

    public List<InvestigationPoint> FindPoints(Vector3 _pos, float _radius)
    {
        return m_SpatialGrid.Find(_pos, 0f, _radius, null);
    }
}
