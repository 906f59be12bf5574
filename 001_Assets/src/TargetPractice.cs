/*
 * Measures damage taken by this object for target practice. It listens for its owner's
 * "<id>_DamageTaken" broadcasts, adds up the amounts, and shows the total and damage per second on
 * the debug text while debugging is on.
 */
using UnityEngine;

public class TargetPractice : MonoBehaviour, ValueListener
{
	private UID m_Owner;

	private float m_TotalDamage;

	private float m_TimeDamageStarted;

	private int m_BroadcastIDDamageTaken = -1;

	private void Start()
	{
		m_Owner = base.transform.GetComponent<UID>();
		// The returned id lets the float overload tell this broadcast apart from others.
		m_BroadcastIDDamageTaken = ValueBroadcaster._AddListener(m_Owner.GetID() + "_DamageTaken", this);
	}

	private void Update()
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			float num = Time.time - m_TimeDamageStarted;
			if (num > 0f)
			{
				DEBUG_text.SetText(base.transform, "Total damage: " + m_TotalDamage);
				// Example: 300 damage over 10 s since the first hit shows 30 DPS.
				DEBUG_text.SetText(base.transform, "DPS: " + m_TotalDamage / num);
			}
		}
	}

	public void ReceiveValueBroadcast(float v, int id)
	{
		if (id == m_BroadcastIDDamageTaken)
		{
			// The clock starts at the first hit received while the running total is zero.
			if (m_TotalDamage == 0f)
			{
				m_TimeDamageStarted = Time.time;
			}
			m_TotalDamage += v;
		}
	}

	public void ReceiveValueBroadcast(int v, int id)
	{
	}

	public void ReceiveValueBroadcast(string v, int id)
	{
	}

	public void ReceiveValueBroadcast(bool v, int id)
	{
	}
}
