/*
 * Runs at most one handler per FixedUpdate and one per LateUpdate on behalf of other code. Add and
 * AddLate replace the stored handler; Remove and RemoveLate clear it whatever is passed.
 */
using UnityEngine;

public class FixedUpdateCallback : MonoBehaviour
{
	public delegate void FixedUpdateHandler();

	private FixedUpdateHandler m_OnFixedUpdate;

	private FixedUpdateHandler m_OnLateUpdate;

	public void Add(FixedUpdateHandler _func)
	{
		m_OnFixedUpdate = _func;
	}

	public void Remove(FixedUpdateHandler _func)
	{
		m_OnFixedUpdate = null;
	}

	public void AddLate(FixedUpdateHandler _func)
	{
		m_OnLateUpdate = _func;
	}

	public void RemoveLate(FixedUpdateHandler _func)
	{
		m_OnLateUpdate = null;
	}

	private void Start()
	{
	}

	private void LateUpdate()
	{
		// Nothing runs until a handler has been set.
		if (m_OnLateUpdate != null)
		{
			m_OnLateUpdate();
		}
	}

	private void FixedUpdate()
	{
		if (m_OnFixedUpdate != null)
		{
			m_OnFixedUpdate();
		}
	}
}
