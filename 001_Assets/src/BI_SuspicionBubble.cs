/*
 * Acts as a suspicion source that an entity carries during the interaction: start registers it
 * with the entity and end removes it. GetSuspicion scales the amount by distance within a radius
 * kept in sync with the SphereCollider. When m_DespawnIfArrestedInMe is set, an arrest schedules a
 * single delayed despawn.
 */
using System.Collections;
using UnityEngine;

public class BI_SuspicionBubble : MonoBehaviour, ISuspicionSource, BasicInteractable.IBasicInteractableExtension
{
	private float m_SuspicionAmount = 80f;

	public bool m_DespawnIfArrestedInMe;

	private float m_Radius;

	private float m_RadiusSquared;

	private SphereCollider m_SphereCollider;

	private Coroutine m_DelayDestroyRoutine;

	public float Suspicion
	{
		get
		{
			return m_SuspicionAmount;
		}
		set
		{
			m_SuspicionAmount = value;
		}
	}

	public float Radius
	{
		get
		{
			return m_Radius;
		}
		set
		{
			m_Radius = value;
			m_SphereCollider.radius = value;
			// The squared radius is cached so GetSuspicion can compare squared distances without a
			// square root.
			m_RadiusSquared = m_Radius * m_Radius;
		}
	}

	private void Awake()
	{
		m_SphereCollider = GetComponent<SphereCollider>();
		Radius = m_SphereCollider.radius;
	}

	private void OnEnable()
	{
		// Unity stops coroutines when an object is disabled, so clearing the handle lets a
		// re-enabled object schedule its despawn again.
		m_DelayDestroyRoutine = null;
	}

	public float GetSuspicion(AIEntity aie)
	{
		if (aie == null || base.transform == null)
		{
			return 0f;
		}
		// Suspicion falls off with the square of the normalised squared distance. With Suspicion
		// 80 and the entity at half the radius, 0.25 squared is 0.0625, giving 75. At or beyond
		// the radius the result is 0.
		return Suspicion * (1f - Mathf.Pow(Mathf.Clamp01((base.transform.position - aie.transform.position).sqrMagnitude / m_RadiusSquared), 2f));
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		aie.AddSuspicionSource(this);
	}

	public void InteractionLogic(AIEntity aie)
	{
		if (m_DespawnIfArrestedInMe && aie.IsBeingArrested())
		{
			DoDelayedDestroy(3f);
		}
	}

	public void InteractionEnd(AIEntity aie)
	{
		aie.RemoveSuspicionSource(this);
	}

	public void InteractionCancel(AIEntity aie)
	{
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	public void DoDelayedDestroy(float delayTime)
	{
		// The handle check means repeated logic calls during an arrest start only one countdown.
		if (m_DelayDestroyRoutine == null && base.gameObject.activeInHierarchy)
		{
			m_DelayDestroyRoutine = StartCoroutine(DelayedDestroy(delayTime));
		}
	}

	private IEnumerator DelayedDestroy(float time)
	{
		yield return new WaitForSeconds(time);
		TrashMan.despawn(base.gameObject);
		m_DelayDestroyRoutine = null;
	}
}
