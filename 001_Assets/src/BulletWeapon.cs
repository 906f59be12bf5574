using UnityEngine;

/// <summary>
/// The shot of a physical weapon, spawned for each projectile as the weapon fires: it hits the first thing in its way
/// that stops a shot (the aimed target counts through any of its colliders), damages it and shows the hit, then goes.
/// </summary>
public class BulletWeapon : WeaponBase
{
	public override bool Init(float _timeAGo, Transform _barrel, Transform _target, Vector3 _targetPos,
	                          float _accuracy, Damage_data _dd, bool _createMuzzleFlash,
	                          float _range, bool isBoosted, float _rand)
	{
		bool accurate = base.Init(_timeAGo, _barrel, _target, _targetPos, _accuracy, _dd, _createMuzzleFlash, _range, isBoosted, _rand);
		PerformRaycast();
		if (m_EntityHit != null)
		{
			WhatWasHit wwh = DoDamage(m_EntityHit);
			CreateHitFX(m_EndPos, m_EndPos - StartPos(), wwh);
		}
		Kill();
		return accurate;
	}
}
