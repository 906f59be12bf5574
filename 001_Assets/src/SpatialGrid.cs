using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets items by their position on the XZ plane into square cells, so that the items near a
/// point are found without looking at all of them. The grid is centred on _mid; positions outside
/// it go to the edge cells.
/// </summary>
public class SpatialGrid<T> where T : class, IPosition
{
    /// <summary>
    /// Filter for Find: return true to keep the item.
    /// </summary>
    public delegate bool CheckValid(T _item);

    private List<T>[,] m_Grid;
    private Dictionary<T, int> m_CellOf = new Dictionary<T, int>();
    private int m_Width;
    private int m_Depth;
    private float m_CellSize;
    private Vector3 m_Mid;

    public SpatialGrid(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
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
    /// Puts the item in the cell of its position now; _verify logs an item added twice.
    /// </summary>
    public void Add(T _item, bool _verify = false)
    {
        if (m_CellOf.ContainsKey(_item))
        {
            if (_verify)
            {
                Debug.LogError("SpatialGrid: item added twice " + _item);
            }
            Remove(_item, false);
        }
        Vector3 pos = _item.GetPos();
        int x = CellX(pos);
        int z = CellZ(pos);
        if (m_Grid[x, z] == null)
        {
            m_Grid[x, z] = new List<T>();
        }
        m_Grid[x, z].Add(_item);
        m_CellOf[_item] = x * m_Depth + z;
    }

    /// <summary>
    /// Takes the item out of the cell it was added to; _validate logs an item that is not there.
    /// </summary>
    public void Remove(T _item, bool _validate = true)
    {
        int cell;
        if (!m_CellOf.TryGetValue(_item, out cell))
        {
            if (_validate)
            {
                Debug.LogError("SpatialGrid: removing an item that is not there " + _item);
            }
            return;
        }
        m_CellOf.Remove(_item);
        m_Grid[cell / m_Depth, cell % m_Depth].Remove(_item);
    }

    /// <summary>
    /// The items from _minDist (inclusive) to _radius (exclusive) of _pos that pass _validate. A
    /// radius below 0 means one cell.
    /// </summary>
    public List<T> Find(Vector3 _pos, float _minDist = 0f, float _radius = -1f, CheckValid _validate = null)
    {
        List<T> result = new List<T>();
        Find(ref result, _pos, _minDist, _radius, _validate);
        return result;
    }

    /// <summary>
    /// As Find, filling the given list (emptied first) so that no new list is made.
    /// </summary>
    public void Find(ref List<T> _result, Vector3 _pos, float _minDist, float _radius, CheckValid _validate)
    {
        if (_result == null)
        {
            _result = new List<T>();
        }
        _result.Clear();
        if (_radius < 0f)
        {
            _radius = m_CellSize;
        }
        float rad2 = _radius * _radius;
        float min2 = _minDist * _minDist;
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
                    float d2 = item.SqrDistToPoint(ref _pos);
                    if (d2 < rad2 && d2 >= min2 && (_validate == null || _validate(item)))
                    {
                        _result.Add(item);
                    }
                }
            }
        }
    }
}
