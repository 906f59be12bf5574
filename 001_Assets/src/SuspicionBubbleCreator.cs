/*
 * Places a suspicion bubble where this entity dies, unless the death was forced or the killer's
 * AIEntity declines to cause one. The bubble is created once from a template chosen by whether the
 * entity is human, and is reused, resized and moved on later calls. If m_DeathTime is positive, a
 * coroutine removes the bubble after that many seconds. Despawn and respawn both remove the
 * bubble, and respawn re-registers the despawn callback.
 */
using System.Collections;
using UnityEngine;

public class SuspicionBubbleCreator : MonoBehaviour, IDeathListener, IRespawnable
{
	public bool m_CreateSuspicionBubbleOnDeath = true;

	public bool m_SnapSuspicionBubbleToGround = true;

	public float m_DeathSuspicionBubbleRadius = 10f;

	public float m_DeathSuspicionBubbleSuspicion = 70f;

	private BI_SuspicionBubble m_DeathSuspicionBubble;

	public float m_DeathTime;

	private Coroutine m_DeathTimeoutCoroutine;

	private AIEntity m_AIEntity;

	private void Awake()
	{
		m_AIEntity = GetComponent<AIEntity>();
		RegisterCallBacks();
	}

	public void Respawned(bool _fromNetwork)
	{
		RemoveSuspicionBubble();
		RegisterCallBacks();
	}

	private void RegisterCallBacks()
	{
		// The registration check stops repeated respawns from adding the same callback twice.
		if (m_AIEntity != null && !m_AIEntity.IsEventCallbackRegistered(AIEventNotification.Despawn, Despawned))
		{
			m_AIEntity.RegisterEventCallback(AIEventNotification.Despawn, Despawned);
		}
	}

	private void Despawned(AIEntity _target, AIEventNotification _event)
	{
		RemoveSuspicionBubble();
	}

	public void DeathCallback(Transform killer, bool forceState)
	{
		if (m_CreateSuspicionBubbleOnDeath && !forceState)
		{
			AIEntity aIEntity = null;
			if (killer != null)
			{
				aIEntity = killer.GetComponent<AIEntity>();
			}
			// A null killer, or one without an AIEntity, always yields a bubble.
			if (aIEntity == null || aIEntity.ShouldCreateSuspicionBubbleIfIKill())
			{
				CreateSuspicionBubble();
			}
		}
	}

	public static void DoSuspicionBubble(Transform t)
	{
		// Does nothing when the transform has no SuspicionBubbleCreator.
		SuspicionBubbleCreator component = t.GetComponent<SuspicionBubbleCreator>();
		if (component != null)
		{
			component.CreateSuspicionBubble();
		}
	}

	public void CreateSuspicionBubble()
	{
		// The existing bubble is reused, so repeat calls only reset its size, suspicion and
		// position.
		if (m_DeathSuspicionBubble == null)
		{
			m_DeathSuspicionBubble = TrashMan.spawn(GetSuspicionBubbleTemplate(), Vector3.zero, default(Quaternion)).GetComponent<BI_SuspicionBubble>();
		}
		m_DeathSuspicionBubble.Radius = m_DeathSuspicionBubbleRadius;
		m_DeathSuspicionBubble.Suspicion = m_DeathSuspicionBubbleSuspicion;
		m_DeathSuspicionBubble.transform.position = ((!m_SnapSuspicionBubbleToGround) ? base.transform.position : SrUtils.GetGroundPoint(base.transform.position));
		if (m_DeathTime > 0f)
		{
			// Any earlier timeout is stopped first, so only the latest call's countdown removes
			// the bubble.
			m_DeathSuspicionBubble.SafeStopCoroutine(ref m_DeathTimeoutCoroutine);
			// The timeout coroutine runs on the bubble's own component.
			m_DeathTimeoutCoroutine = m_DeathSuspicionBubble.StartCoroutine(DeathTimeout(m_DeathTime));
		}
	}

	private Transform GetSuspicionBubbleTemplate()
	{
		if (m_AIEntity != null && m_AIEntity.IsHuman())
		{
			return Manager.GetSpawnManager().m_DeadBodySuspicionBubblePrefab;
		}
		return Manager.GetSpawnManager().m_ExplosionSuspicionBubblePrefab;
	}

	private IEnumerator DeathTimeout(float time)
	{
		yield return new WaitForSeconds(time);
		RemoveSuspicionBubble();
		m_DeathTimeoutCoroutine = null;
	}

	public void RemoveSuspicionBubble()
	{
		if (m_DeathSuspicionBubble != null)
		{
			m_DeathSuspicionBubble.DoDelayedDestroy(0f);
			m_DeathSuspicionBubble = null;
		}
		// Also cancels a pending timeout so it cannot fire after removal.
		this.SafeStopCoroutine(ref m_DeathTimeoutCoroutine);
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.grey;
		VelleZo.DrawGizmoCircle((!m_SnapSuspicionBubbleToGround) ? base.transform.position : SrUtils.GetGroundPoint(base.transform.position), m_DeathSuspicionBubbleRadius);
	}
}
