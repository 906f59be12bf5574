/*
 * Shows an explosion object once a delay has passed after enabling, and from the first frame posts
 * a loud danger noise to the AI world every half second.
 */
using UnityEngine;

public class LoudNoises : MonoBehaviour
{
	float m_timer = 0;
	public Transform m_Explosion;
	public float m_ExplosionDelay = 2;
	float m_ExplodeTimer = 0;
	bool m_Exploded = false;

	private void OnEnable ()
	{
		m_Exploded = false;
		m_ExplodeTimer = 0;
		m_Explosion.gameObject.SetActive ( false );
	}

	private void Update ()
	{
		if ( !m_Exploded )
		{
			m_ExplodeTimer += Time.deltaTime;
			if ( m_ExplodeTimer >= m_ExplosionDelay )
			{
				m_Exploded = true;
				m_Explosion.gameObject.SetActive ( true );
			}
		}

		m_timer += Time.deltaTime;
		float delay = 0.5f;
		if ( m_timer >= delay )
		{
			// Subtracting keeps the leftover time, so the rate stays two per second over uneven
			// frames.
			m_timer -= delay;
				
			Message msg = Message.CreateMessageCause ( EventMessageType.NOISE_DANGER_LOUD, transform, transform, 300, 100000000, 16, Projectile.InSilentVolume ( transform.position) );
			Manager.GetAIWorld ().AddMessage ( msg );
		}

	}
}
