/*
 * Serializable ammo settings for a weapon, bundling fire rate, magazine and reload, damage,
 * critical, beam, sound, suppression, charge and accuracy values as defaults that can be edited.
 * The constructor fixes the slot to ammo, so every instance of this class occupies that slot.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponAttachmentAmmo : WeaponAttachment
{
	public WeaponAmmoType m_Type;
	public float m_time_between_shots = 0.1f;
	public int m_max_bullet_count = 10;
	public float m_reload_time = 1f;
	public float m_ReloadSpeed = 1f;
	public int m_ProjectilesPerShot = 1;
	public float m_DamageRadius;
	public float m_ChanceToGibOnDie;
	public float m_CritChance;
	public float m_AutoReloadTime = 1f;
	public float m_knockback_amount;
	/// <summary>
	/// The min/max pairs here and below start with min not above max, but nothing in this class
	/// enforces that order.
	/// </summary>
	public int m_burstMin = 1;
	public int m_burstMax = 1;
	public float m_burstWaitMultiplier = 1f;
	public float m_damage_multiplybeam = 1f;
	public float m_damage_multiplybeamtime = 2f;
	public float m_damage_beamInterval = 0.1f;
	public float m_MinBeamWidth = 0.25f;
	public float m_MaxBeamWidth = 3f;
	public float m_MinVolume = 0.4f;
	public float m_MaxVolume = 1.65f;
	public float m_MinPitch = 0.85f;
	public float m_MaxPitch = 1.15f;
	public float m_ChanceToGibOnHurt = 0.1f;
	public float m_damage_min = 1f;
	public float m_damage_max = 2f;
	public float m_CritDamageMultiplier = 2f;
	public float m_armor_pierce = 0.1f;
	public float m_shield_damage = 1f;
	public float m_Emp = 0.01f;
	public int m_max_ammo = 1000;
	public float m_ammo_from_pack = 100f;
	public float m_DestructionToRegister;
	public float m_SuppressionMiss = 0.3f;
	public float m_SuppressionHit = 0.3f;
	public float m_ChanceToCallReinforcements;
	public Transform m_Effect;
	public float m_ChargeTime;
	public bool m_FullAmmoOnCharge;
	public Transform m_ChargeEffect;
	public bool m_ChargeEveryShot = true;
	public int m_MuzzleFlashFreq = 1;
	public float m_AccuracyDelta = 0.01f;
	public float m_AccuracyRegen = 0.015f;

	/// <summary>
	/// Passes the ammo slot to the base constructor, so no other slot can be chosen.
	/// </summary>
	public WeaponAttachmentAmmo() : base(WeaponAttachmentSlot.ammo)
	{
	}
}
