using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets line items (road edges) into every square cell their segment crosses on the XZ plane,
/// and finds the line nearest a point. The grid is centred on _mid.
/// </summary>
public class SpatialGridLine<T> where T : class, ILine
{
    /// <summary>
    /// Filter for FindNearest: given the query point, the line and the caller's flag, return true
    /// to accept the line.
    /// </summary>
    public delegate bool CheckValid(Vector3 _pos, T _item, bool _flag);

    private List<T>[,] m_Grid;
    private int m_Width;
    private int m_Depth;
    private float m_CellSize;
    private Vector3 m_Mid;

    public SpatialGridLine(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
    {
        m_Width = _gridWidth;
        m_Depth = _gridDepth;
        m_CellSize = _cellSize;
        m_Mid = _mid;
        m_Grid = new List<T>[m_Width, m_Depth];
    }

    private int CellX(Vector3 _pos)
    {
        return Mathf.Clamp(Mathf.FloorToInt((_pos.x - m_Mid.x) / m_CellSize + m_Width * 0.5f), 0, m_Width - 1);
    }

    private int CellZ(Vector3 _pos)
    {
        return Mathf.Clamp(Mathf.FloorToInt((_pos.z - m_Mid.z) / m_CellSize + m_Depth * 0.5f), 0, m_Depth - 1);
    }

    /// <summary>
    /// Adds the item to each cell that the segment from _from to _to passes through, stepping a
    /// quarter cell at a time.
    /// </summary>
    public void AddLine(Vector3 _from, Vector3 _to, T _item)
    {
        float len = (_to - _from).magnitude;
        int steps = Mathf.Max(1, Mathf.CeilToInt(len / (m_CellSize * 0.25f)));
        for (int i = 0; i <= steps; i++)
        {
            Vector3 p = Vector3.Lerp(_from, _to, (float)i / steps);
            int x = CellX(p);
            int z = CellZ(p);
            if (m_Grid[x, z] == null)
            {
                m_Grid[x, z] = new List<T>();
            }
            if (!m_Grid[x, z].Contains(_item))
            {
                m_Grid[x, z].Add(_item);
            }
        }
    }

    /// <summary>
    /// The line nearest _pos within _radius that _validate accepts, or null; _along is where on
    /// that line the nearest point lies.
    /// </summary>
    public T FindNearest(Vector3 _pos, float _radius, CheckValid _validate, out float _along, bool _flag)
    {
        _along = 0f;
        T best = null;
        float bestDist = _radius;
        HashSet<T> seen = new HashSet<T>();
        Vector3 corner = new Vector3(_radius, 0f, _radius);
        int x0 = CellX(_pos - corner);
        int x1 = CellX(_pos + corner);
        int z0 = CellZ(_pos - corner);
        int z1 = CellZ(_pos + corner);
        for (int x = x0; x <= x1; x++)
        {
            for (int z = z0; z <= z1; z++)
            {
                List<T> cell = m_Grid[x, z];
                if (cell == null)
                {
                    continue;
                }
                foreach (T item in cell)
                {
                    if (!seen.Add(item))
                    {
                        continue;
                    }
                    float along;
                    float dist = item.GetDist(_pos, out along);
                    if (dist < bestDist && (_validate == null || _validate(_pos, item, _flag)))
                    {
                        best = item;
                        bestDist = dist;
                        _along = along;
                    }
                }
            }
        }
        return best;
    }
}
