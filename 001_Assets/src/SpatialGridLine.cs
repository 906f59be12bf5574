using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets line items (road edges) into every square cell their segment crosses on the XZ plane,
/// and finds the line nearest a point. The grid is centred on _mid.
/// </summary>
public class SpatialGridLine<T> : SpatialGridCells<T> where T : class, ILine
{
    /// <summary>
    /// Filter for FindNearest: given the query point, the line and the caller's flag, return true
    /// to accept the line.
    /// </summary>
    public delegate bool CheckValid(Vector3 _pos, T _item, bool _flag);

    public SpatialGridLine(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
        : base(_gridWidth, _gridDepth, _cellSize, _mid)
    {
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
            List<T> cell = CellAt(Vector3.Lerp(_from, _to, (float)i / steps));
            if (!cell.Contains(_item))
            {
                cell.Add(_item);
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
        foreach (List<T> cell in CellsAround(_pos, _radius))
        {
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
        return best;
    }
}
