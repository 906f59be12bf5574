using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Health, shield and armor of anything that can be damaged. Damage goes through the shield, then
/// the armor, then the health; at zero health the owner is knocked out (when it can be, and can
/// then be revived or bleeds out) or dies. The changes reach the owner's components as the
/// MSG_KnockedOut, Death and MSG_Regenerate messages and the UI as the "_SetHealth", "_SetShield",
/// "_SetArmor" and "_DamageTaken" broadcasts. The server decides; clients follow it through
/// NetworkHealthManager.
/// </summary>
[RequireComponent(typeof(UID))]
public class Health : NetworkBehaviour, IDamageReciever, ILoadSave, ICallback
{
	/// <summary>
	/// A component on the owner that changes the damage it receives (by direction, for example).
	/// </summary>
	public interface IDamageReceivedMod
	{
		void ModDamage(Damage_data dd);
		bool IsValid(Transform _perp);
	}

	public HealthType m_HealthType;
	public float m_baseHealth = 100f;
	public float m_baseShield;
	public float m_baseArmor;
	[Tooltip("Health regained per second.")]
	public float m_RegenRate;
	[Tooltip("Shield regained per second, once m_ShieldRegenDelay seconds have passed without damage.")]
	public float m_ShieldRegenRate = 10f;
	public float m_ShieldRegenDelay = 3f;
	[Tooltip("Knocked out at zero health instead of dying; a knocked out owner dies after m_KnockedOutTime seconds unless revived.")]
	public bool m_CanBeKnockedOut;
	public float m_KnockedOutTime = 30f;
	[Tooltip("Part of the maximum health a revived owner comes back with.")]
	public float m_ReviveHealth = 0.5f;
	public bool m_RequiresForceShootToAttack;
	public Shield m_ShieldTemplate;

	[HideInInspector]
	public AIEntity m_AIEntity;

	private float m_Health;
	private float m_Shield;
	private float m_Armor;
	private bool m_IsAlive = true;
	private bool m_IsConcious = true;
	private float m_KnockedOutTimer;
	private float m_ReviveAmount;
	private float m_LastReviveTime = -1f;
	private float m_LastDamageTime = -1f;

	private Modifiers m_Modifiers;
	private UID m_UID;
	private readonly List<IDamageReceivedMod> m_DamageMods = new List<IDamageReceivedMod>();
	private Transform m_ShieldNode;
	private Shield m_ShieldInstance;

	private int m_BroadcastIDHealth = -1;
	private int m_BroadcastIDShield = -1;
	private int m_BroadcastIDArmor = -1;
	private int m_BroadcastIDDamageTaken = -1;

	public class SaveStateHealth : SaveComponentBase
	{
		public float m_Health;
		public float m_Shield;
		public float m_Armor;
		public bool m_IsAlive;
		public bool m_IsConcious;

		public SaveStateHealth()
		{
		}

		public SaveStateHealth(Health h)
		{
			m_Health = h.m_Health;
			m_Shield = h.m_Shield;
			m_Armor = h.m_Armor;
			m_IsAlive = h.m_IsAlive;
			m_IsConcious = h.m_IsConcious;
		}
	}

	public bool Invulnerable { get; set; }

	public bool is_alive
	{
		get { return m_IsAlive; }
	}

	public bool is_concious
	{
		get { return m_IsAlive && m_IsConcious; }
	}

	/// <summary>
	/// How far a revive of the knocked out owner has got, 0 to 1.
	/// </summary>
	public float ReviveAmount
	{
		get { return m_ReviveAmount; }
	}

	public bool IsBeingRevived
	{
		get { return !is_concious && m_LastReviveTime >= 0f && Time.time - m_LastReviveTime < 0.5f; }
	}

	private void Awake()
	{
		m_AIEntity = GetComponent<AIEntity>();
		m_UID = GetComponent<UID>();
		m_Modifiers = GetComponent<Modifiers>();
		UpdateDamageReceivedMods();
	}

	private void Start()
	{
		string id = m_UID.GetID().ToString();
		m_BroadcastIDHealth = ValueBroadcaster.GetIDIndex(id + "_SetHealth");
		m_BroadcastIDShield = ValueBroadcaster.GetIDIndex(id + "_SetShield");
		m_BroadcastIDArmor = ValueBroadcaster.GetIDIndex(id + "_SetArmor");
		m_BroadcastIDDamageTaken = ValueBroadcaster.GetIDIndex(id + "_DamageTaken");

		m_Health = GetMaxHealth(m_Modifiers);
		m_Shield = GetMaxShield();
		m_Armor = GetMaxArmor();

		if (m_ShieldTemplate != null && m_ShieldInstance == null)
		{
			m_ShieldInstance = Instantiate(m_ShieldTemplate);
			m_ShieldInstance.SetOwner(this);
			m_ShieldInstance.transform.SetParent(m_ShieldNode != null ? m_ShieldNode : transform, false);
		}
		BroadcastState();
	}

	private void OnEnable()
	{
		NetworkHealthManager.Add(this);
	}

	private void OnDisable()
	{
		NetworkHealthManager.Remove(this);
		CallbackManager.RemoveLogicCallback(this);
	}

	// Maximums and regeneration ===========================================================

	public float GetMaxHealth(Modifiers modifiers)
	{
		if (modifiers == null)
		{
			return m_baseHealth;
		}
		return m_baseHealth * modifiers.GetModifier(ModifierType.HealthModifier) + modifiers.GetModifierAdditive(ModifierType.HealthOffset);
	}

	private float GetMaxShield()
	{
		if (m_Modifiers == null)
		{
			return m_baseShield;
		}
		return m_baseShield * m_Modifiers.GetModifier(ModifierType.ShieldModifier) + m_Modifiers.GetModifierAdditive(ModifierType.Shield);
	}

	private float GetMaxArmor()
	{
		return m_baseArmor + (m_Modifiers != null ? m_Modifiers.GetModifierAdditive(ModifierType.Armor) : 0f);
	}

	/// <summary>
	/// Health regained per second with these modifiers.
	/// </summary>
	public float GetRegenerateAmount(Modifiers modifiers)
	{
		if (modifiers == null)
		{
			return m_RegenRate;
		}
		return (m_RegenRate + modifiers.GetModifierAdditive(ModifierType.HealthRegenRate)) * modifiers.GetModifier(ModifierType.HealthRegenRateMultiplier);
	}

	public float GetHealth()
	{
		return m_Health;
	}

	public float GetHealthPercentage(bool recalc = true)
	{
		float max = recalc ? GetMaxHealth(m_Modifiers) : m_baseHealth;
		return max > 0f ? Mathf.Clamp01(m_Health / max) : 0f;
	}

	/// <summary>
	/// While knocked out: how far the revive has got, or else how far the owner has bled out.
	/// </summary>
	public float GetActivityProgress()
	{
		if (is_concious)
		{
			return 0f;
		}
		if (IsBeingRevived)
		{
			return m_ReviveAmount;
		}
		return m_KnockedOutTime > 0f ? Mathf.Clamp01(m_KnockedOutTimer / m_KnockedOutTime) : 0f;
	}

	public void SetShieldFull()
	{
		m_Shield = GetMaxShield();
		BroadcastState();
	}

	public void SetShieldNode(Transform node)
	{
		m_ShieldNode = node;
		if (m_ShieldInstance != null)
		{
			m_ShieldInstance.transform.SetParent(node != null ? node : transform, false);
		}
	}

	private void BroadcastState()
	{
		ValueBroadcaster._Broadcast(m_BroadcastIDHealth, GetHealthPercentage(true));
		float maxShield = GetMaxShield();
		ValueBroadcaster._Broadcast(m_BroadcastIDShield, maxShield > 0f ? m_Shield / maxShield : 0f);
		float maxArmor = GetMaxArmor();
		ValueBroadcaster._Broadcast(m_BroadcastIDArmor, maxArmor > 0f ? m_Armor / maxArmor : 0f);

		if (m_ShieldInstance != null)
		{
			if (m_Shield > 0f && m_IsAlive)
			{
				m_ShieldInstance.Show();
			}
			else
			{
				m_ShieldInstance.Hide();
			}
		}
	}

	// Per-frame work: regeneration, bleeding out, poison ==================================

	/// <summary>
	/// Runs the per-frame work only while there is some to do.
	/// </summary>
	public void UpdateCallbackStatus()
	{
		bool needed = m_IsAlive && (!m_IsConcious || m_Health < GetMaxHealth(m_Modifiers) || m_Shield < GetMaxShield()
			|| m_Armor < GetMaxArmor() || IsPoisoned());
		if (needed)
		{
			CallbackManager.AddLogicCallback(this);
		}
		else
		{
			CallbackManager.RemoveLogicCallback(this);
		}
	}

	private bool IsPoisoned()
	{
		return m_Modifiers != null && m_Modifiers.GetModifierAdditive(ModifierType.Poison) > 0f;
	}

	/// <summary>
	/// Called when a poison modifier has been put on the owner.
	/// </summary>
	public void Poisoned()
	{
		UpdateCallbackStatus();
	}

	public void Logic()
	{
		if (!m_IsAlive)
		{
			CallbackManager.RemoveLogicCallback(this);
			return;
		}
		// Clients follow the server's numbers.
		if (SrNetworkManager.RemoteClient)
		{
			return;
		}

		float dt = Time.deltaTime;
		if (!m_IsConcious)
		{
			m_KnockedOutTimer += dt;
			if (m_KnockedOutTime > 0f && m_KnockedOutTimer >= m_KnockedOutTime && !IsBeingRevived)
			{
				Die(null, true);
			}
			return;
		}

		if (IsPoisoned())
		{
			float multiplier = m_Modifiers.GetModifier(ModifierType.PoisonDamageRecievedMultiplier);
			Damage_data poison = new Damage_data(WeaponAmmoType.standard, m_Modifiers.GetModifierAdditive(ModifierType.Poison) * multiplier * dt,
				0f, null, 0f, 0f, Vector3.zero, null, null, 0f, false, false);
			poison.m_RicochetAndDecals = false;
			Do_damage(poison, false);
			if (!m_IsAlive || !m_IsConcious)
			{
				return;
			}
		}

		m_Health = Mathf.Min(GetMaxHealth(m_Modifiers), m_Health + GetRegenerateAmount(m_Modifiers) * dt);
		if (Time.time - m_LastDamageTime >= m_ShieldRegenDelay * (m_Modifiers != null ? m_Modifiers.GetModifier(ModifierType.ShieldRegenWaitTimeMultiplier) : 1f))
		{
			float shieldRegen = m_ShieldRegenRate + (m_Modifiers != null ? m_Modifiers.GetModifierAdditive(ModifierType.ShieldRegenRate) : 0f);
			m_Shield = Mathf.Min(GetMaxShield(), m_Shield + shieldRegen * dt);
			float armorRegen = m_Modifiers != null ? m_Modifiers.GetModifierAdditive(ModifierType.ArmorRegenRateOffset) : 0f;
			m_Armor = Mathf.Min(GetMaxArmor(), m_Armor + armorRegen * dt);
		}
		BroadcastState();
		UpdateCallbackStatus();
	}

	public void Callback()
	{
	}

	public bool IsDestroyed()
	{
		return this == null;
	}

	// Damage ==============================================================================

	public void UpdateDamageReceivedMods()
	{
		m_DamageMods.Clear();
		foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
		{
			IDamageReceivedMod mod = behaviour as IDamageReceivedMod;
			if (mod != null && behaviour.enabled)
			{
				m_DamageMods.Add(mod);
			}
		}
	}

	/// <summary>
	/// Whether a hit from this attacker would be changed by one of the damage mods (for example a
	/// hit in the back).
	/// </summary>
	public bool WillUseDamageMods(Transform _perp)
	{
		foreach (IDamageReceivedMod mod in m_DamageMods)
		{
			if (mod.IsValid(_perp))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Allies are not hurt, except by damage that hurts everyone around (explosions).
	/// </summary>
	public bool CanBeHit(Damage_data dd)
	{
		if (!m_IsAlive || Invulnerable)
		{
			return false;
		}
		return dd.m_Perp == null || dd.m_Perp == m_UID || !m_UID.IsAlly(dd.m_Perp) || dd.DamagesFriendlyUnits();
	}

	private static IDamageReciever GetReceiver(Transform t)
	{
		DamageReciever receiver = t.GetComponent<DamageReciever>();
		if (receiver != null)
		{
			return receiver;
		}
		return t.GetComponentInParent<Health>();
	}

	/// <summary>
	/// Whether a shot stops at this transform: anything without health does; something with health
	/// does when it can be hit, and then it is killable.
	/// </summary>
	public static bool CanBeHit(Transform t, Damage_data dd, out bool killable)
	{
		IDamageReciever receiver = GetReceiver(t);
		if (receiver == null)
		{
			killable = false;
			return true;
		}
		killable = receiver.CanBeHit(dd);
		return killable;
	}

	public static WhatWasHit TryDoDamage(Transform t, Damage_data dd, bool _deliberate)
	{
		IDamageReciever receiver = GetReceiver(t);
		return receiver != null ? receiver.Do_damage(dd, _deliberate) : WhatWasHit.Ground;
	}

	public WhatWasHit Do_damage(Damage_data dd, bool _deliberate)
	{
		if (!CanBeHit(dd))
		{
			return WhatWasHit.Nothing;
		}
		if (SrNetworkManager.RemoteClient)
		{
			// The server applies the damage and tells this client.
			return m_Shield > 0f ? WhatWasHit.Shield : m_Armor > 0f ? WhatWasHit.Armor : FleshHit();
		}

		foreach (IDamageReceivedMod mod in m_DamageMods)
		{
			mod.ModDamage(dd);
		}
		if (m_Modifiers != null)
		{
			dd.Damage *= m_Modifiers.GetModifier(ModifierType.DamageRecievedMultiplier);
		}

		WhatWasHit wwh = ApplyDamage(dd);
		if (NetworkServer.active && NetworkHealthManager.Get() != null)
		{
			NetworkHealthManager.Get().CallRpcActuallyApplyDamage(m_UID.GetSNID(), Damage_dataNet.ValueOf(dd));
		}

		if (m_Health <= 0f && m_IsAlive)
		{
			if (m_CanBeKnockedOut && m_IsConcious)
			{
				KnockOut();
			}
			else
			{
				dd.m_Kills++;
				Die(dd, false);
			}
		}
		return wwh;
	}

	private WhatWasHit FleshHit()
	{
		return m_HealthType == HealthType.Organic ? WhatWasHit.Organic : WhatWasHit.Inorganic;
	}

	/// <summary>
	/// Takes the damage off the shield, the armor and the health, each scaled for the ammo type.
	/// </summary>
	private WhatWasHit ApplyDamage(Damage_data dd)
	{
		WeaponManager weapons = Manager.GetWeaponManager();
		float damage = dd.Damage;
		WhatWasHit wwh = FleshHit();
		m_LastDamageTime = Time.time;

		Stunable stunable = GetComponent<Stunable>();
		if (dd.Emp > 0f && stunable != null)
		{
			stunable.Stunned(dd.Emp);
		}

		if (m_Shield > 0f && damage > 0f)
		{
			float multiplier = weapons.GetBaseShieldDamageMultiplier(dd.m_DamageType);
			float taken = Mathf.Min(m_Shield, damage * multiplier);
			m_Shield -= taken;
			damage -= multiplier > 0f ? taken / multiplier : damage;
			wwh = WhatWasHit.Shield;
		}
		if (m_Armor > 0f && damage > 0f)
		{
			float multiplier = weapons.GetBaseArmorDamangeMultiplier(dd.m_DamageType);
			float taken = Mathf.Min(m_Armor, damage * multiplier);
			m_Armor -= taken;
			damage -= multiplier > 0f ? taken / multiplier : damage;
			if (wwh != WhatWasHit.Shield)
			{
				wwh = WhatWasHit.Armor;
			}
		}
		if (damage > 0f)
		{
			float multiplier = m_HealthType == HealthType.Organic ? weapons.GetBaseOrganicsMultiplier(dd.m_DamageType) : weapons.GetBaseInorganicsMultiplier(dd.m_DamageType);
			float taken = Mathf.Min(m_Health, damage * multiplier);
			m_Health -= taken;
			dd.DoXP(taken);
			ValueBroadcaster._Broadcast(m_BroadcastIDDamageTaken, taken);
		}

		BroadcastState();
		UpdateCallbackStatus();
		return wwh;
	}

	private void KnockOut()
	{
		m_Health = 0f;
		m_IsConcious = false;
		m_KnockedOutTimer = 0f;
		m_ReviveAmount = 0f;
		SendMessage("MSG_KnockedOut", 0f, SendMessageOptions.DontRequireReceiver);
		BroadcastState();
		UpdateCallbackStatus();
	}

	private void Die(Damage_data cause, bool reviveFail)
	{
		DoDie();
		if (NetworkServer.active && NetworkHealthManager.Get() != null)
		{
			uint perp = cause != null && cause.m_Perp != null ? cause.m_Perp.GetID() : 0;
			NetworkHealthManager.Get().CallRpcDie(m_UID.GetSNID(), perp, Damage_dataNet.ValueOf(cause), reviveFail);
		}
	}

	private void DoDie()
	{
		if (!m_IsAlive)
		{
			return;
		}
		m_Health = 0f;
		m_Shield = 0f;
		m_IsAlive = false;
		m_IsConcious = false;
		SendMessage("Death", 0f, SendMessageOptions.DontRequireReceiver);
		BroadcastState();
		CallbackManager.RemoveLogicCallback(this);
	}

	/// <summary>
	/// Kills at once, whatever the health; with _network the clients are told too.
	/// </summary>
	public void ForceKill(bool gib = false, bool _network = true)
	{
		DoDie();
		if (_network && NetworkServer.active && NetworkHealthManager.Get() != null)
		{
			NetworkHealthManager.Get().CallRpcForceKill(m_UID.GetSNID(), gib);
		}
	}

	// Revive ==============================================================================

	/// <summary>
	/// One frame of reviving a knocked out owner at the given speed (revives per second); true
	/// once the owner is up again.
	/// </summary>
	public bool Do_revive(float speed)
	{
		if (!m_IsAlive)
		{
			return false;
		}
		if (m_IsConcious)
		{
			return true;
		}

		m_LastReviveTime = Time.time;
		m_ReviveAmount = Mathf.Clamp01(m_ReviveAmount + speed * Time.deltaTime);
		if (m_ReviveAmount >= 1f)
		{
			Revive(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Brings the owner back: a revive by an ally gives back part of the health, a repair or reset
	/// all of it.
	/// </summary>
	public void Revive(bool revivedByAlly)
	{
		DoRevive(revivedByAlly);
		if (NetworkServer.active && NetworkHealthManager.Get() != null)
		{
			NetworkHealthManager.Get().CallRpcRevive(m_UID.GetSNID(), revivedByAlly);
		}
	}

	private void DoRevive(bool revivedByAlly)
	{
		float max = GetMaxHealth(m_Modifiers);
		m_Health = revivedByAlly ? max * m_ReviveHealth : max;
		if (!revivedByAlly)
		{
			m_Shield = GetMaxShield();
			m_Armor = GetMaxArmor();
		}
		m_IsAlive = true;
		m_IsConcious = true;
		m_ReviveAmount = 0f;
		m_KnockedOutTimer = 0f;
		SendMessage("MSG_Regenerate", m_Health, SendMessageOptions.DontRequireReceiver);
		BroadcastState();
		UpdateCallbackStatus();
	}

	// Network =============================================================================

	/// <summary>
	/// Sends the numbers to the clients, so any update they missed is put right.
	/// </summary>
	public void SyncState()
	{
		if (NetworkServer.active && NetworkHealthManager.Get() != null)
		{
			NetworkHealthManager.Get().CallRpcSyncState(m_UID.GetSNID(), m_Health, m_Shield, m_Armor);
		}
	}

	public void OnSyncState(float health, float shield, float armor)
	{
		m_Health = health;
		m_Shield = shield;
		m_Armor = armor;
		BroadcastState();
	}

	public void OnRpcActuallyApplyDamage(Damage_dataNet dmgNet)
	{
		if (m_IsAlive)
		{
			ApplyDamage(new Damage_data(dmgNet));
		}
	}

	public void OnRpcDie(uint perpNID, Damage_dataNet causeNet, bool _reviveFail)
	{
		DoDie();
	}

	public void OnRpcForceKill(bool gib)
	{
		DoDie();
	}

	public void OnRpcRevive(bool _reviveSuccess)
	{
		DoRevive(_reviveSuccess);
	}

	// Save ================================================================================

	public SaveComponentBase CreateSave()
	{
		return new SaveStateHealth(this);
	}

	public void FromSave(SaveComponentBase _parent)
	{
		SaveStateHealth save = _parent as SaveStateHealth;
		if (save == null)
		{
			return;
		}

		m_Health = save.m_Health;
		m_Shield = save.m_Shield;
		m_Armor = save.m_Armor;
		m_IsConcious = save.m_IsConcious;
		if (save.m_IsAlive)
		{
			m_IsAlive = true;
		}
		else
		{
			DoDie();
		}
		BroadcastState();
		UpdateCallbackStatus();
	}
}
