using UnityEngine;

/// <summary>
/// An area queued for cover recalculation, stamped with the time since the level loaded.
/// </summary>
class RecalcCover
{
	// **** LOCAL DATA ****

	// Description of area we want to recalc cover in
	public Vector3 m_Min, m_Max;
	public float m_Time;

	public RecalcCover(Vector3 _min, Vector3 _max)
	{
		m_Min = _min;
		m_Max = _max;
		m_Time = Time.timeSinceLevelLoad;
	}
};
