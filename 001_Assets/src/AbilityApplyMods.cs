/*
 * Picks a target for a modifier-applying ability from raycast hits, then walks the owner toward it
 * until it is within range, and then advances the ability. IsValidTarget filters hits by whether
 * the target is alive and conscious, whether it has a Modifiers component, and the optional
 * health, ally and enemy flags. ActivatingStart and OnPoppedCallback share m_Goto, the pending
 * move state, and keep issuing moves until the distance check passes. Cancel force-stops that
 * move.
 */
using UnityEngine;

public class AbilityApplyMods : Ability
{
	[System.Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public bool m_RequiresHealthComponent;

		public bool m_RequiresNotFullHealth;

		public bool m_RequiresAlly;

		public bool m_RequiresEnemy;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityApplyMods(this, owner);
		}
	}

	/// <summary>
	/// Copied from the data object in the constructor and read by IsValidTarget for each hit.
	/// </summary>
	public bool m_RequiresHealthComponent;

	public bool m_RequiresNotFullHealth;

	public bool m_RequiresAlly;

	public bool m_RequiresEnemy;

	/// <summary>
	/// Move state pushed while closing the distance; when it pops it calls OnPoppedCallback, and
	/// Cancel force-stops it.
	/// </summary>
	private GoToPoint m_Goto;

	public AbilityApplyMods(AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		m_RequiresHealthComponent = _data.m_RequiresHealthComponent;
		m_RequiresNotFullHealth = _data.m_RequiresNotFullHealth;
		m_RequiresAlly = _data.m_RequiresAlly;
		m_RequiresEnemy = _data.m_RequiresEnemy;
	}

	protected override int FindValidTargetPrepped(RaycastHit[] hits)
	{
		return GetValidTargetIndex(hits);
	}

	/// <summary>
	/// Returns the index of the first hit that passes IsValidTarget, so hit order decides the pick;
	/// returns -1 when none pass, including for an empty array.
	/// </summary>
	private int GetValidTargetIndex(RaycastHit[] hits)
	{
		for (int i = 0; i < hits.Length; i++)
		{
			if (IsValidTarget(hits[i]))
			{
				return i;
			}
		}
		return -1;
	}

	protected override void ActiveFinished(Transform _targetWas)
	{
		base.ActiveFinished(_targetWas);
	}

	private bool IsValidTarget(RaycastHit hit)
	{
		Transform transform = GetTransform(hit);
		AIEntity component = transform.GetComponent<AIEntity>();
		bool result = true;
		if (component != null && (component.m_Dead || !component.m_Concious))
		{
			result = false;
		}
		if (result && transform.GetComponent<Modifiers>() == null)
		{
			result = false;
		}
		if (result)
		{
			if (m_RequiresHealthComponent && transform.GetComponent<Health>() == null)
			{
				result = false;
			}
			else if (m_RequiresNotFullHealth && transform.GetComponent<Health>().GetHealthPercentage(true) == 1f)
			{
				result = false;
			}
		}
		// Only targets with an AIEntity can fail the ally or enemy rules; a hijacked AIEntity
		// still passes the ally rule even when the owner does not count it as an ally.
		if (result && m_RequiresAlly && !m_Owner.IsAlly(transform) && component != null && !component.Hijacked)
		{
			result = false;
		}
		if (result && m_RequiresEnemy && !m_Owner.IsEnemy(transform) && component != null)
		{
			result = false;
		}
		return result;
	}

	protected override void ActivatingStart()
	{
		base.ActivatingStart();
		if (m_Range > 0f)
		{
			if (!(bool)m_Owner || !m_Target)
			{
				Debug.LogErrorFormat("AbilityApplyMods {0} can't start because owner = {1} & target = {2}", m_Name, m_Owner, m_Target);
				return;
			}
			float magnitude = (m_Owner.transform.position - m_Target.position).magnitude;
			if (magnitude < m_Range)
			{
				AdvanceAbility(m_Target);
				return;
			}
			m_AIEntity.SetRun();
			// Stops 5 units inside the range so arrival lands within it: a range of 12 moves to 7
			// from the target, and a range of 3 clamps to 0.
			float val = m_Range - 5f;
			val = Mathf.Max(val, 0f);
			m_Goto = m_AIEntity.MoveTo(m_Target.position, val);
			if (m_Goto != null)
			{
				m_Goto.m_OnPopped = OnPoppedCallback;
				m_Goto.m_EndOnStopping = true;
			}
		}
		else
		{
			AdvanceAbility(m_Target);
		}
	}

	public void OnPoppedCallback(State _state)
	{
		// Ignores pops that arrive once the ability is no longer activating or active.
		if (m_State != AbilityState.activating && m_State != AbilityState.active)
		{
			return;
		}
		GoToPoint goToPoint = (GoToPoint)_state;
		float num = 0f;
		if (m_Owner == null)
		{
			Debug.Log(" No Owner for AbilityApplyMod");
		}
		if (m_Target != null)
		{
			num = (m_Owner.transform.position - m_Target.position).magnitude;
		}
		// A lost target, or one now within range, ends the approach; otherwise the move is issued
		// again toward the target's current position, looping until the range check passes.
		if (m_Target == null || num < m_Range)
		{
			m_Goto = null;
			AdvanceAbility(m_Target);
			return;
		}
		m_AIEntity.SetRun();
		float val = m_Range - 5f;
		val = Mathf.Max(val, 0f);
		m_Goto = m_AIEntity.MoveTo(m_Target.position, val);
		if (m_Goto != null)
		{
			m_Goto.m_OnPopped = OnPoppedCallback;
			m_Goto.m_EndOnStopping = true;
		}
	}

	public override void Cancel()
	{
		m_AIEntity.Log("cancel " + m_State);
		if (m_Goto != null)
		{
			m_Goto.ForceStop(false);
		}
		m_Goto = null;
		if (m_State == AbilityState.activating || m_State == AbilityState.active)
		{
			base.Cancel();
		}
		else
		{
			base.Cancel();
		}
	}
}
