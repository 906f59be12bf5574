using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The square cells on the XZ plane that SpatialGrid and SpatialGridLine bucket their items into.
/// The grid is centred on _mid; positions outside it go to the edge cells.
/// </summary>
public class SpatialGridCells<T> where T : class
{
    protected List<T>[,] m_Grid;
    protected int m_Width;
    protected int m_Depth;
    protected float m_CellSize;
    protected Vector3 m_Mid;

    public SpatialGridCells(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
    {
        m_Width = _gridWidth;
        m_Depth = _gridDepth;
        m_CellSize = _cellSize;
        m_Mid = _mid;
        m_Grid = new List<T>[m_Width, m_Depth];
    }

    protected int CellX(Vector3 _pos)
    {
        return Mathf.Clamp(Mathf.FloorToInt((_pos.x - m_Mid.x) / m_CellSize + m_Width * 0.5f), 0, m_Width - 1);
    }

    protected int CellZ(Vector3 _pos)
    {
        return Mathf.Clamp(Mathf.FloorToInt((_pos.z - m_Mid.z) / m_CellSize + m_Depth * 0.5f), 0, m_Depth - 1);
    }

    /// <summary>
    /// The cell of the position, made the first time an item goes into it.
    /// </summary>
    protected List<T> CellAt(Vector3 _pos)
    {
        int x = CellX(_pos);
        int z = CellZ(_pos);
        if (m_Grid[x, z] == null)
        {
            m_Grid[x, z] = new List<T>();
        }
        return m_Grid[x, z];
    }

    /// <summary>
    /// The cells that hold items, in the square of cells within _radius of _pos.
    /// </summary>
    protected IEnumerable<List<T>> CellsAround(Vector3 _pos, float _radius)
    {
        Vector3 corner = new Vector3(_radius, 0f, _radius);
        int x1 = CellX(_pos + corner);
        int z1 = CellZ(_pos + corner);
        for (int x = CellX(_pos - corner); x <= x1; x++)
        {
            for (int z = CellZ(_pos - corner); z <= z1; z++)
            {
                if (m_Grid[x, z] != null)
                {
                    yield return m_Grid[x, z];
                }
            }
        }
    }
}
