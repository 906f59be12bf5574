/*
 * Runs a designator ability. While active, it charges a timer and scales a pooled target marker
 * from zero to full size at the chosen ground point. Once fully charged, it registers itself with
 * the sky drop ability of every agent that has one. Targeting picks the first raycast hit that
 * lands near the nav mesh and on a floor, and stores that point in m_BestPos; Start and each
 * ActiveLogic copy it into m_TargetPos. Start and Stop are guarded by m_IsDesignating, so repeated
 * activation or cancellation does nothing extra, and Stop unregisters the designator only if
 * charging completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Obsolete]
public class AbilitySkyDropDesignate : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public Transform m_ChargeFXTemplate;

		public Transform m_AnimatedTargetTemplate;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilitySkyDropDesignate(this, owner);
		}
	}

	/// <summary>
	/// Seconds of charge needed at normal speed; GetChargeTime returns it unchanged.
	/// </summary>
	private float m_ChargeTime = 9f;

	private float m_ChargeTimer;

	/// <summary>
	/// Records whether Start holstered a weapon, so Stop draws it back out only in that case.
	/// </summary>
	private bool m_HadWeaponOut;

	private bool m_IsDesignating;

	private bool m_IsCharged;

	private Transform m_AnimatedTargetTemplate;

	private Transform m_AnimatedTarget;

	private Vector3 m_BestPos;

	private bool m_IntroOver;

	public AbilitySkyDropDesignate(AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		m_AnimatedTargetTemplate = _data.m_AnimatedTargetTemplate;
	}

	protected override void ActiveStart()
	{
		base.ActiveStart();
		Start();
	}

	protected override void ActiveFinished(Transform _targetWas)
	{
		base.ActiveFinished(_targetWas);
		Stop();
	}

	public override void Cancel()
	{
		base.Cancel();
		Stop();
	}

	protected override bool ActiveLogic()
	{
		bool result = base.ActiveLogic();
		// The target point follows m_BestPos every frame rather than being fixed at Start.
		m_TargetPos = m_BestPos;
		float num = 1f;
		// A positive jammer amount halves the charge rate; with a global bonus of 1, filling takes
		// 9 seconds unjammed and 18 jammed.
		if (m_Mods != null && m_Mods.GetModifierAdditive(ModifierType.JammerAmount) > 0f)
		{
			num = 0.5f;
		}
		float globalBonus = ProgressionManager.Get().GetGlobalBonus(ProgressionManager.BonusType.FREDDesignatorSpeedIncrease);
		m_ChargeTimer += Time.deltaTime * num * globalBonus;
		// Charge fraction clamped to 0..1; e.g. a timer of 4.5 against 9 gives 0.5, which also
		// sets the marker to half size below.
		float num2 = Mathf.Clamp01(m_ChargeTimer / GetChargeTime());
		if (m_AnimatedTarget != null)
		{
			// Switches to the tracking loop once the Intro clip has finished, and only once per
			// designation.
			if (!m_IntroOver && !m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Intro"))
			{
				m_AnimatedTarget.GetComponent<Animation>().Play("Tracking_Loop");
				m_IntroOver = true;
			}
			m_AnimatedTarget.localScale = Vector3.one * num2;
		}
		// Runs once per designation when the charge first reaches full; m_IsCharged blocks repeats
		// until Start or Stop clears it.
		if (num2 == 1f && !m_IsCharged)
		{
			if (m_AnimatedTarget != null && !m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Locked"))
			{
				m_AnimatedTarget.GetComponent<Animation>().Play("Locked");
			}
			m_IsCharged = true;
			List<AgentAI> agents = AgentAI.GetAgents();
			foreach (AgentAI item in agents)
			{
				Abilities abilities = item.GetAbilities();
				// The lookup result for the sky drop ID is cast to AbilitySkyDrop; agents where it
				// comes back null are skipped.
				AbilitySkyDrop abilitySkyDrop = (AbilitySkyDrop)abilities.GetAbility(Manager.GetAbilityManager().GetSkyDropAbilityID());
				if (abilitySkyDrop != null)
				{
					abilitySkyDrop.AddDesignator(this);
				}
			}
		}
		// After the Locked clip ends, the marker settles into Locked_Loop.
		if (m_IsCharged && m_AnimatedTarget != null && !m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Locked") && !m_AnimatedTarget.GetComponent<Animation>().IsPlaying("Tracking_Loop"))
		{
			m_AnimatedTarget.GetComponent<Animation>().Play("Locked_Loop");
		}
		return result;
	}

	private void Start()
	{
		m_TargetPos = m_BestPos;
		if (!m_IsDesignating)
		{
			m_IntroOver = false;
			m_IsDesignating = true;
			m_CancelOnWrongMouseClick = false;
			m_ChargeTimer = 0f;
			m_IsCharged = false;
			// The weapon is put away for the duration, and its prior state is restored by Stop.
			m_HadWeaponOut = m_AIEntity.HasWeaponOut();
			if (m_HadWeaponOut)
			{
				m_AIEntity.PutWeaponAway();
			}
			m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true);
			if (m_AnimatedTarget == null)
			{
				// The marker comes from the TrashMan pool and is returned to it in Stop rather
				// than destroyed.
				m_AnimatedTarget = TrashMan.spawn(m_AnimatedTargetTemplate, m_TargetPos, Quaternion.identity);
				m_AnimatedTarget.GetComponent<Animation>().Play("Intro");
			}
		}
	}

	private float GetChargeTime()
	{
		return m_ChargeTime;
	}

	private void Stop()
	{
		if (m_IsDesignating)
		{
			m_IsDesignating = false;
			// Only a charged designator was added to the sky drop abilities, so only then is it
			// removed.
			if (m_IsCharged)
			{
				List<AgentAI> agents = AgentAI.GetAgents();
				foreach (AgentAI item in agents)
				{
					Abilities abilities = item.GetAbilities();
					AbilitySkyDrop abilitySkyDrop = (AbilitySkyDrop)abilities.GetAbility(Manager.GetAbilityManager().GetSkyDropAbilityID());
					if (abilitySkyDrop != null)
					{
						abilitySkyDrop.RemoveDesignator(this);
					}
				}
			}
			m_IsCharged = false;
			m_CancelOnWrongMouseClick = true;
			m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false);
			if (m_HadWeaponOut)
			{
				m_AIEntity.GetWeaponOut();
			}
			if (m_AnimatedTarget != null)
			{
				TrashMan.despawn(m_AnimatedTarget.gameObject);
				m_AnimatedTarget = null;
			}
		}
	}

	protected override int FindValidTargetPrepped(RaycastHit[] hits)
	{
		return GetValidTargetIndex(hits);
	}

	private int GetValidTargetIndex(RaycastHit[] hits)
	{
		// Returns the index of the first hit that passes IsValidTarget, or -1 if none does.
		for (int i = 0; i < hits.Length; i++)
		{
			if (IsValidTarget(hits[i]))
			{
				return i;
			}
		}
		return -1;
	}

	private bool IsValidTarget(RaycastHit hit)
	{
		NavMeshHit hit2;
		// Snaps the hit point to the nearest nav mesh position within 10 units, then adjusts it
		// onto the floor by raycast. m_BestPos is written as a side effect, so a successful sample
		// stays there even when the floor check then fails.
		if (NavMesh.SamplePosition(hit.point, out hit2, 10f, 16777215))
		{
			m_BestPos = hit2.position;
			if (AIEntity.GetFloorPosRayCast(ref m_BestPos))
			{
				return true;
			}
		}
		return false;
	}

	public Vector3 GetPos()
	{
		// Returns the current target point, which tracks m_BestPos while active.
		return m_TargetPos;
	}
}
