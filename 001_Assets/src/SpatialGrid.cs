using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buckets items by their position on the XZ plane into square cells, so that the items near a
/// point are found without looking at all of them. The grid is centred on _mid; positions outside
/// it go to the edge cells.
/// </summary>
public class SpatialGrid<T> : SpatialGridCells<T> where T : class, IPosition
{
    /// <summary>
    /// Filter for Find: return true to keep the item.
    /// </summary>
    public delegate bool CheckValid(T _item);

    private Dictionary<T, List<T>> m_CellOf = new Dictionary<T, List<T>>();

    public SpatialGrid(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
        : base(_gridWidth, _gridDepth, _cellSize, _mid)
    {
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
        List<T> cell = CellAt(_item.GetPos());
        cell.Add(_item);
        m_CellOf[_item] = cell;
    }

    /// <summary>
    /// Takes the item out of the cell it was added to; _validate logs an item that is not there.
    /// </summary>
    public void Remove(T _item, bool _validate = true)
    {
        List<T> cell;
        if (!m_CellOf.TryGetValue(_item, out cell))
        {
            if (_validate)
            {
                Debug.LogError("SpatialGrid: removing an item that is not there " + _item);
            }
            return;
        }
        m_CellOf.Remove(_item);
        cell.Remove(_item);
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
        foreach (List<T> cell in CellsAround(_pos, _radius))
        {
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
