/*
 * Keeps a LineRenderer stretched between two transforms for a limited lifetime; the owner calls
 * Update each tick and drops the beam once Update returns false.
 */
using UnityEngine;

public class EffectLine
{
	public LineRenderer m_lr;
	float m_TimeLeft;
	Transform m_From;
	Transform m_Dest;
	Color m_Tint;

	public EffectLine(LineRenderer _lr, float _time, Transform _from, Transform _to, Color _tint)
	{
		m_lr = _lr;
		m_TimeLeft = _time;
		m_From = _from;
		m_Dest = _to;
		m_Tint = _tint;
	}



	//returns false if beam has expired
	public bool Update()
	{
		// The step is fixed rather than frame time, so a lifetime of 1.0 runs out on about the
		// 31st call.
		m_TimeLeft -= 0.03333f;
		if(m_TimeLeft < 0)
		{
			return false;
		}
		
		if(m_From != null)
		{
			m_lr.SetPosition (0, m_From.position);
		}
		if(m_Dest != null)
		{
			m_lr.SetPosition (1, m_Dest.position);
			m_lr.SetColors(m_Tint, m_Tint);
		}
		
		return true;
	}




}
