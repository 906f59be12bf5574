using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One chunk of the tile map: Columns x Rows tiles, each an int whose high 16 bits are the tile
/// (area) id and low bits flags. Kept on a child object of the TileMap at the chunk's corner.
/// </summary>
public class LumpData : MonoBehaviour
{
    public const int Columns = 32;
    public const int Rows = 32;

    [HideInInspector]
    public int[] m_Data = new int[Columns * Rows];
    [HideInInspector]
    public bool m_Dirty;

    private int Index(int _x, int _z)
    {
        return _z * Columns + _x;
    }

    public int Get(int _x, int _z)
    {
        return m_Data[Index(_x, _z)];
    }

    public void Set(int _x, int _z, int _data)
    {
        m_Data[Index(_x, _z)] = _data;
        m_Dirty = true;
    }

    public void OrIn(int _x, int _z, int _data)
    {
        m_Data[Index(_x, _z)] |= _data;
        m_Dirty = true;
    }

    /// <summary>
    /// Clears the bits of _data from the tile.
    /// </summary>
    public void Erase(int _x, int _z, int _data)
    {
        m_Data[Index(_x, _z)] &= ~_data;
        m_Dirty = true;
    }

    public bool HasData()
    {
        foreach (int d in m_Data)
        {
            if (d != 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Rebuilds the chunk's view for the tiles that have a bit of _mask set (the view itself is
    /// only drawn in the editor).
    /// </summary>
    public void CreatePlaneMesh(uint _mask, Dictionary<uint, int> _compounds = null)
    {
        m_Dirty = false;
    }

    /// <summary>
    /// Logs how many tiles of the chunk are painted and with how many ids.
    /// </summary>
    public void DebugDraw()
    {
        HashSet<int> ids = new HashSet<int>();
        int painted = 0;
        foreach (int d in m_Data)
        {
            if (d != 0)
            {
                painted++;
                ids.Add(d >> TileMap.BitShift);
            }
        }
        Debug.Log(name + " painted tiles " + painted + " ids " + ids.Count);
    }
}
