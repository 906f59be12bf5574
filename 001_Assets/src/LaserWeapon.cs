using UnityEngine;

/// <summary>
/// The beam of a beam weapon. It stays on while the weapon fires, follows the barrel and the
/// target, and damages what it touches every beam interval; damage, beam width and the loop
/// sound's volume and pitch grow from their start values to their full values over the ramp time.
/// </summary>
public class LaserWeapon : WeaponBase
{
	private Transform m_Barrel;
	private Vector3 m_AimPos;
	private float m_BaseDamage;

	private float m_DamageMultiplier = 1f;
	private float m_RampTime;
	private float m_BeamInterval = 0.1f;
	private float m_MinBeamWidth;
	private float m_MaxBeamWidth;
	private SECTR_PointSource m_PointSource;
	private float m_MinVolume;
	private float m_MaxVolume;
	private float m_MinPitch;
	private float m_MaxPitch;

	private float m_BeamTime;
	private float m_NextDamageTime;

	public override bool Init(float _timeAGo, Transform _barrel, Transform _target, Vector3 _targetPos,
	                          float _accuracy, Damage_data _dd, bool _createMuzzleFlash,
	                          float _range, bool isBoosted, float _rand)
	{
		m_Barrel = _barrel;
		bool accurate = base.Init(_timeAGo, _barrel, _target, _targetPos, _accuracy, _dd, _createMuzzleFlash, _range, isBoosted, _rand);
		m_AimPos = m_EndPos;
		m_BaseDamage = m_DD.Damage;
		m_BeamTime = 0f;
		m_NextDamageTime = 0f;
		CreateTracer(StartPos());
		return accurate;
	}

	/// <summary>
	/// multiplier: damage factor reached after rampTime seconds of firing; interval: seconds
	/// between damage ticks.
	/// </summary>
	public void SetFinalDamageMultiplier(float multiplier, float rampTime, float interval, float minWidth, float maxWidth,
	                                     SECTR_PointSource pointSource, float minVolume, float maxVolume, float minPitch, float maxPitch)
	{
		m_DamageMultiplier = multiplier;
		m_RampTime = rampTime;
		m_BeamInterval = interval;
		m_MinBeamWidth = minWidth;
		m_MaxBeamWidth = maxWidth;
		m_PointSource = pointSource;
		m_MinVolume = minVolume;
		m_MaxVolume = maxVolume;
		m_MinPitch = minPitch;
		m_MaxPitch = maxPitch;
	}

	protected override Vector3 StartPos()
	{
		return m_Barrel != null ? m_Barrel.position : m_StartPos;
	}

	private float Ramp()
	{
		return m_RampTime > 0f ? Mathf.Clamp01(m_BeamTime / m_RampTime) : 1f;
	}

	protected override void LateUpdate()
	{
		if (!m_Killyourself)
		{
			m_BeamTime += Time.deltaTime;
			float ramp = Ramp();

			if (m_BeamTime >= m_NextDamageTime)
			{
				m_NextDamageTime = m_BeamTime + Mathf.Max(m_BeamInterval, 0.01f);
				DamageTick(ramp);
			}

			if (m_LR != null)
			{
				float width = Mathf.Lerp(m_MinBeamWidth, m_MaxBeamWidth, ramp);
				m_LR.SetWidth(width, width);
				m_LR.SetPosition(0, StartPos());
				m_LR.SetPosition(1, m_EndPos);
			}

			if (m_PointSource != null)
			{
				m_PointSource.Volume = Mathf.Lerp(m_MinVolume, m_MaxVolume, ramp);
				m_PointSource.Pitch = Mathf.Lerp(m_MinPitch, m_MaxPitch, ramp);
			}
		}
		base.LateUpdate();
	}

	private void DamageTick(float ramp)
	{
		m_EndPos = m_Target != null ? AIEntity.GetTargetPos(m_Target) : m_AimPos;
		m_EntityHit = null;
		m_HitIsValid = false;
		m_DD.Damage = m_BaseDamage * Mathf.Lerp(1f, m_DamageMultiplier, ramp);

		PerformRaycast();
		if (m_EntityHit != null)
		{
			WhatWasHit wwh = DoDamage(m_EntityHit);
			CreateHitFX(m_EndPos, m_EndPos - StartPos(), wwh);
		}
	}
}
