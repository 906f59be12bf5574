/*
 * Awards skill XP to the interacting entity at one chosen moment: start, end or cancel. The amount
 * is the base XP plus a bonus that scales with progression. It is then multiplied by each IBI_XP
 * on the object, by m_StealthMultiplier after m_StealthTime of stealth, and by a cooldown factor.
 */
using UnityEngine;

public class BI_XP : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	public interface IBI_XP
	{
		float GetXPMultiplier(AIEntity aie);
	}

	public enum TriggerTime
	{
		start,
		cancel,
		end
	}

	private float m_TimeOfLastAward;

	private IBI_XP[] m_IBI_XPs;

	[Header("Base xp to awward")]
	public float m_XP;

	public float m_XPProgression0;

	public float m_XPProgression1;

	public float m_TimeBetweenRewards = 600f;

	public float m_MinTimeBetweenRewards = 120f;

	public float m_StealthMultiplier = 2f;

	private float m_StealthTime = 90f;

	public TriggerTime m_TriggerTime = TriggerTime.end;

	private void Awake()
	{
		// The first award is placed far enough in the past that it gets the full cooldown factor
		// of 1.
		m_TimeOfLastAward = 0f - m_TimeBetweenRewards - m_MinTimeBetweenRewards;
		m_IBI_XPs = GameObjectExtensions.GetInterfaces<IBI_XP>(base.gameObject);
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.start)
		{
			AddXP(aie);
		}
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.end)
		{
			AddXP(aie);
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.cancel)
		{
			AddXP(aie);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void AddXP(AIEntity aie)
	{
		Skills component = aie.GetComponent<Skills>();
		if (component != null)
		{
			float num = m_XP + Mathf.Lerp(m_XPProgression0, m_XPProgression1, ProgressionManager.progression);
			if (m_IBI_XPs != null)
			{
				IBI_XP[] iBI_XPs = m_IBI_XPs;
				foreach (IBI_XP iBI_XP in iBI_XPs)
				{
					num *= iBI_XP.GetXPMultiplier(aie);
				}
			}
			if (component.HasBeenStealthFor(m_StealthTime))
			{
				num *= m_StealthMultiplier;
			}
			// With the default settings and an award at time 100, nothing is given until 220, half
			// at 520, and the full amount from 820 on.
			num *= Mathf.Clamp01((Time.time - m_TimeOfLastAward - m_MinTimeBetweenRewards) / m_TimeBetweenRewards);
			if (num > 0f)
			{
				// A zero result leaves the timestamp unchanged, so a blocked attempt does not
				// restart the cooldown.
				m_TimeOfLastAward = Time.time;
				component.AddXP(num);
			}
		}
	}
}
