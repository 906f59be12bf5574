/*
 * Data holder for one AIEntity's arrest progress: resist timing and count, stationary time and
 * state.
 */
using UnityEngine;

public class ExtraArrestInfo
{
	public AIEntity	m_AIEntity;
	public Transform m_ProjectionLocal;

	public float m_ResistingTime;
	public int	 m_CountResist;
	public float m_StationaryTime;
	public bool m_resist;

	public ArrestState m_State;

	public string m_Name;

	/// <summary>
	/// Only the entity is set here; every other field keeps its default value.
	/// </summary>
	public ExtraArrestInfo( AIEntity _aie )
	{
		m_AIEntity = _aie;
	}
}
