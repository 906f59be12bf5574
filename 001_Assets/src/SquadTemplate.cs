using UnityEngine;

/// <summary>
/// Where the members of a newly spawned squad stand and follow, relative to the leader (member 0).
/// </summary>
public class SquadTemplate : MonoBehaviour
{
    public Vector3[] m_Offsets = new Vector3[0];

    /// <summary>
    /// The offset of the member at _positionInSquad; members past the template stand at the
    /// leader's place.
    /// </summary>
    public Vector3 GetPosOffset(int _positionInSquad)
    {
        if (_positionInSquad >= 0 && _positionInSquad < m_Offsets.Length)
        {
            return m_Offsets[_positionInSquad];
        }
        return Vector3.zero;
    }
}
