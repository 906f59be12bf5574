using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes control of an enemy or civilian: the owner walks up to the target and holds it for a
/// time that grows with how far the target's hijack level is above the owner's; on success the
/// target joins the owner's side and gains the hijacked abilities.
/// </summary>
public class AbilityHijack : Ability
{
	[Serializable]
	public new class AbilityData : Ability.AbilityData
	{
		/// <summary>
		/// Abilities given to an entity once it has been hijacked.
		/// </summary>
		public List<int> m_HijackedAbilityIDs = new List<int>();

		public override Ability Create(UID owner)
		{
			return new AbilityHijack(this, owner);
		}
	}

	public delegate void TargetHijackedDelegate(Transform t);

	/// <summary>
	/// Saved with the entity that was being hijacked, so the attempt is not lost with the load.
	/// </summary>
	public class SaveAbilityHijack : Ability.SaveAbility
	{
		public uint m_TargetID;

		public SaveAbilityHijack()
		{
		}

		public SaveAbilityHijack(AbilityHijack a) : base(a)
		{
			UID target = a.m_Target != null ? a.m_Target.GetComponent<UID>() : null;
			m_TargetID = target != null ? target.GetID() : 0;
		}
	}

	/// <summary>
	/// Seconds a hijack takes when the target needs no more than the hijacker's level, and the
	/// seconds added for each level it needs above it.
	/// </summary>
	private const float BaseHijackTime = 3f;
	private const float HijackTimePerLevel = 2f;

	/// <summary>
	/// Targets being hijacked right now and the ability hijacking each, so two agents never
	/// hijack the same target.
	/// </summary>
	private static readonly Dictionary<AIEntity, AbilityHijack> ms_Hijacking = new Dictionary<AIEntity, AbilityHijack>();

	private readonly List<int> m_HijackedAbilityIDs;

	public AbilityHijack(Ability.AbilityData _data, UID _owner) : base(_data, _owner)
	{
		m_HijackedAbilityIDs = ((AbilityData)_data).m_HijackedAbilityIDs;
	}

	public static float GetHijackTime(int levelRequired, int hijackerLevel)
	{
		return BaseHijackTime + HijackTimePerLevel * Mathf.Max(0, levelRequired - hijackerLevel);
	}

	/// <summary>
	/// Called when the level is reset: no hijack is running any more.
	/// </summary>
	public static void OnReset()
	{
		ms_Hijacking.Clear();
	}

	public static bool ValidHijackTarget(UID target, AIEntity hijacker)
	{
		return target != null && ValidHijackTarget(target.GetComponent<AIEntity>(), hijacker);
	}

	/// <summary>
	/// A conscious entity that can be hijacked at all, is not on the hijacker's side, is not
	/// already controlled and is not being hijacked by another agent.
	/// </summary>
	public static bool ValidHijackTarget(AIEntity target, AIEntity hijacker)
	{
		if (target == null || hijacker == null || target == hijacker)
		{
			return false;
		}

		AbilityHijack other;
		if (ms_Hijacking.TryGetValue(target, out other) && other.m_AIEntity != hijacker)
		{
			return false;
		}

		return target.ValidHijackTarget() && target.m_Concious && !target.m_UID.m_IsHijacked
			&& target.HijackLevelRequired >= 0 && !hijacker.m_UID.IsAlly(target.m_UID);
	}

	protected override void ActivatingStart()
	{
		base.ActivatingStart();
		AIEntity target = m_Target != null ? m_Target.GetComponent<AIEntity>() : null;
		if (ValidHijackTarget(target, m_AIEntity))
		{
			ms_Hijacking[target] = this;
			float time = GetHijackTime(target.HijackLevelRequired, m_AIEntity.GetHijackerLevel());
			m_AIEntity.HijackTarget(m_Target, m_Range, time, TargetHijacked, true, AudioManager.Get().m_HijackTimer);
		}
		else
		{
			Cancel();
		}
	}

	private void TargetHijacked(Transform target)
	{
		ReleaseTarget();
		// A null target means the hijack was interrupted.
		if (target == null)
		{
			Cancel();
			return;
		}

		AIEntity aie = target.GetComponent<AIEntity>();
		aie.Hijack(m_AIEntity, false);
		foreach (int abilityID in m_HijackedAbilityIDs)
		{
			if (aie.GetAbilities().CanAddAbility(abilityID))
			{
				aie.GetAbilities().AddAbility(abilityID, null);
			}
		}
		ActiveFinished(target);
		m_Target = null;
	}

	private void ReleaseTarget()
	{
		AIEntity target = m_Target != null ? m_Target.GetComponent<AIEntity>() : null;
		AbilityHijack owner;
		if (target != null && ms_Hijacking.TryGetValue(target, out owner) && owner == this)
		{
			ms_Hijacking.Remove(target);
		}
	}

	public override void Cancel()
	{
		ReleaseTarget();
		m_Target = null;
		base.Cancel();
	}

	protected override int FindValidTargetPrepped(RaycastHit[] hits)
	{
		for (int i = 0; i < hits.Length; i++)
		{
			AIEntity aie = GetTransform(hits[i]).GetComponent<AIEntity>();
			if (ValidHijackTarget(aie, m_AIEntity))
			{
				return i;
			}
		}
		return -1;
	}

	public override Ability.SaveAbility ToSave()
	{
		return new SaveAbilityHijack(this);
	}

	public override void FromSave(Ability.SaveAbility a)
	{
		base.FromSave(a);
		SaveAbilityHijack save = a as SaveAbilityHijack;
		if (save != null && save.m_TargetID > 0)
		{
			UID target = AIWorld.Get().GetUID(save.m_TargetID);
			m_Target = target != null ? target.transform : null;
		}
	}

	public override void Remove()
	{
		ReleaseTarget();
		base.Remove();
	}
}
