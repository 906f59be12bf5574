using UnityEngine;

/// <summary>
/// Base of components that refresh at a fixed rate instead of every frame: DoUpdate runs once on
/// the first frame after enabling and then once every m_UpdateInterval seconds while enabled.
/// </summary>
public abstract class FixedUpdate : MonoBehaviour
{
	public float m_UpdateInterval = 0.1f;

	private float m_NextUpdateTime;

	protected virtual void OnEnable()
	{
		m_NextUpdateTime = Time.time;
	}

	private void Update()
	{
		if (Time.time >= m_NextUpdateTime)
		{
			m_NextUpdateTime = Time.time + m_UpdateInterval;
			DoUpdate();
		}
	}

	protected abstract void DoUpdate();
}
