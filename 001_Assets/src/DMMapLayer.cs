/*
 * Tags an object with a map layer; a negative m_MapLayer keeps it out of the map bake.
 */
using UnityEngine;

public class DMMapLayer : MonoBehaviour
{
    [Header("set to < 0 if this object is to not be baked into the map: -1 = no bake, 2 = gameplay, 4 = building")]
    public int m_MapLayer;

    public bool ShouldBeBaked()
    {
        return m_MapLayer >= 0;
    }
}
