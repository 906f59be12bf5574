using UnityEngine;

/// <summary>
/// Tracer trail of a shot. It lives on for m_FadeTime once the shot has hit, so the shot is
/// despawned only after its trail has faded out.
/// </summary>
public class FX_LineTrail : MonoBehaviour
{
	public float m_FadeTime = 0.2f;

	[HideInInspector]
	public float life;
	[HideInInspector]
	public bool hasHit;

	private void OnEnable()
	{
		life = m_FadeTime;
		hasHit = false;
	}

	private void Update()
	{
		if (hasHit && life > 0f)
		{
			life = Mathf.Max(0f, life - Time.deltaTime);
		}
	}
}
