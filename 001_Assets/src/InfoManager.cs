/*
 * Keeps a list of info entries (story, VIP, compound) with their lock and purchase state and moves
 * them forward as districts are entered. A DISTRICT_ENTERED broadcast marks matching prerequisites
 * complete and calls UnlockInfo. UnlockInfo flags the entry, broadcasts INFO_UNLOCKED and gives
 * VIP entries a random location. It then buys any zero-cost entry at once through PurchaseInfo.
 * PurchaseInfo charges funds, broadcasts INFO_PURCHASED, then records the district's next story ID
 * or unlocks further IDs, which can chain more free purchases and spawn a VIP. Start must run
 * first, since until then the listener ID is -1 and no broadcast matches.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Registers for value broadcasts in Start; only the int overload of ReceiveValueBroadcast acts on
/// them.
/// </summary>
public class InfoManager : MonoBehaviour, ValueListener
{
	public enum InfoType
	{
		Story,
		VIP,
		Compound,
	}

	[System.Serializable]
	public class InfoData
	{
		public int m_ID;
		public InfoType m_Type;

		public string m_Name;

		/// <summary>
		/// When this is 0 or more, PurchaseInfo spawns this VIP at the location held in
		/// m_VIPLocationID.
		/// </summary>
		public int m_VIPToSpawnID = -1;
		/// <summary>
		/// UnlockInfo overwrites this for VIP entries with a random VIP location; GetDescription
		/// and PurchaseInfo both look it up.
		/// </summary>
		public int m_VIPLocationID = -1;

		//Story stuff:
		public bool m_Purchased;
		public bool m_Unlocked;
		/// <summary>
		/// Ignored for Story entries, because GetCost returns 0 for them whatever is stored here.
		/// </summary>
		public float m_Cost;
		public string m_Text;

		/// <summary>
		/// District.NONE means there is no prerequisite, and UpdateUnlockedState treats that as
		/// met.
		/// </summary>
		public District m_PreReq_DistrictToEnter;
		public bool m_PreReq_DistrictToEnterComplete;

		/// <summary>
		/// Only followed for non-Story entries when they are bought; Story entries use
		/// m_NextStoryID instead.
		/// </summary>
		public List<int> m_InfoIDsToUnlock;
		public bool m_InfoIDsToUnlockExpanded;

        public District m_District;
		/// <summary>
		/// On purchase this is written into m_NextStoryIDs at the slot for m_District, which queues
		/// the next story for ReleaseStoryInfo.
		/// </summary>
		public int m_NextStoryID = -1;

		public InfoData(int id)
		{
			m_ID = id;
		}

        /// <summary>
        /// VIP entries append their location's description, so the location ID must refer to a
        /// known location by the time this is called.
        /// </summary>
        public string GetDescription()
        {
            string desc = m_Text;

            if(m_Type == InfoType.VIP)
            {
                desc += "\n" + Manager.GetLocationManager().GetLocationData(m_VIPLocationID).GetDescription();
            }

			return desc;
        }

		public float GetCost()
		{
			if (m_Type == InfoType.Story)
			{
				return 0.0f;
			}

			return m_Cost;
		}

		/// <summary>
		/// Only ever sets the flag and never clears it, so calling it again after an unlock changes
		/// nothing.
		/// </summary>
		public void UpdateUnlockedState()
		{
			if (!m_Unlocked)
			{
				if (m_PreReq_DistrictToEnterComplete || m_PreReq_DistrictToEnter == District.NONE)
				{
					m_Unlocked = true;
				}
			}
		}
	}

	[HideInInspector]
	public int m_InfoIDCounter = 0;
	public List<InfoData> m_InfoData = new List<InfoData>();

	/// <summary>
	/// Stays -1 until Start registers the listener, so broadcasts that arrive before then match
	/// nothing.
	/// </summary>
	int m_DistrictEnteredBroadcastID = -1;

    /// <summary>
    /// Indexed by casting District to int, so every District value used with it must fall between 0
    /// and 7.
    /// </summary>
    public int[] m_NextStoryIDs = new int[8];

    /// <summary>
    /// A linear scan that returns the first entry with a matching ID, or null if none match;
    /// duplicate IDs hide every later entry.
    /// </summary>
    public InfoData GetInfoData(int id)
	{
		for (int i = 0; i < m_InfoData.Count; ++i)
		{
			if (m_InfoData[i].m_ID == id)
			{
				return m_InfoData[i];
			}
		}

		return null;
	}

	//Interface to retrieve map tooltips, and legend information from interface
	public interface IGetMapToolTipText
	{
		string GetMapToolTipText();
		string GetMapLegendText();
	}

	/// <summary>
	/// Returns null when the object has no component implementing IGetMapToolTipText.
	/// </summary>
	public string GetMapToolTipText(UID uid)
	{
		IGetMapToolTipText mapIF = uid.gameObject.GetInterface<IGetMapToolTipText>();
		
		if(mapIF != null)
		{
			return mapIF.GetMapToolTipText();
		}
	
		//NULL TEXT, object not attached, or no interface implmented
		return null;
	}
	
	void Start()
	{
		m_DistrictEnteredBroadcastID = ValueBroadcaster._AddListener("DISTRICT_ENTERED", this);
	}

	public void ReceiveValueBroadcast(float v, int id)
	{

	}

	/// <summary>
	/// v is the entered district cast to int. Entries are compared by their prerequisite cast to
	/// int, and the Complete flag stops an entry from being unlocked twice.
	/// </summary>
	public void ReceiveValueBroadcast(int v, int id)
	{
		if (id == m_DistrictEnteredBroadcastID)
		{
			for (int i = 0; i < m_InfoData.Count; ++i)
			{
				if (!m_InfoData[i].m_PreReq_DistrictToEnterComplete && (int)m_InfoData[i].m_PreReq_DistrictToEnter == v)
				{
					m_InfoData[i].m_PreReq_DistrictToEnterComplete = true;

					// UnlockInfo can buy free entries, which in turn can unlock others, so a
					// single district entry may cascade through several entries.
					UnlockInfo(m_InfoData[i].m_ID);
				}
			}
		}
	}

	public void ReceiveValueBroadcast(string v, int id)
	{

	}

	public void ReceiveValueBroadcast(bool v, int id)
	{

	}

	/// <summary>
	/// Does not check m_Unlocked or m_Purchased; CanPurchaseInfo is the gate for those checks.
	/// </summary>
	public bool PurchaseInfo(int id)
	{
		InfoData info = GetInfoData(id);

		if (info != null)
		{
			// Free entries skip the money manager entirely. Otherwise OffsetFunds with a negative
			// amount decides the purchase, and if it reports false nothing is marked as bought.
			if (info.GetCost() <= 0.0f || Manager.GetMoneyManager().OffsetFunds(-info.GetCost(), true, true))
			{
				info.m_Purchased = true;
				ValueBroadcaster._Broadcast(ValueBroadcaster.GetIDIndex("INFO_PURCHASED"), id);

                if (info.m_Type == InfoType.Story)
                {
                    // A Story entry replaces its district's queued story, which chains stories one
                    // after another per district.
                    m_NextStoryIDs[(int)info.m_District] = info.m_NextStoryID;
                }
                else
                {
                    // Each listed ID goes through UnlockInfo, and a free one among them is bought
                    // in turn.
                    for (int i = 0; i < info.m_InfoIDsToUnlock.Count; ++i)
					{
						UnlockInfo(info.m_InfoIDsToUnlock[i]);
					}
                }

				if (info.m_VIPToSpawnID >= 0)
				{
					SpawnManager.Get().SpawnVIP(info.m_VIPToSpawnID,
						Manager.GetLocationManager().GetLocationData(info.m_VIPLocationID).m_Location,
						VIPType.Standard,
						-1);
				}

				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns an empty string for unknown or unbought entries, so text is only ever shown once an
	/// entry has been bought.
	/// </summary>
	public string GetVisibleDescription(int id)
	{
		InfoData info = GetInfoData(id);

		if (info == null || !info.m_Purchased)
		{
			return string.Empty;
		}

		return info.GetDescription();
	}

	public bool CanPurchaseInfo(int id)
	{
		InfoData info = GetInfoData(id);

		if (info == null)
		{
			return false;
		}
		else if (info.m_Purchased)
		{
			return false;
		}
		else if (!info.m_Unlocked)
		{
			return false;
		}

		// Only asks whether the funds suffice; nothing is spent by this check.
		return info.GetCost() <= 0.0f || Manager.GetMoneyManager().CanAfford(info.GetCost());
	}

	/// <summary>
	/// An unknown ID is ignored silently. Unlocking an entry that is already unlocked broadcasts
	/// again and, for VIP entries, picks a new location.
	/// </summary>
	public void UnlockInfo(int id)
	{
		InfoData info = GetInfoData(id);

		if (info == null)
		{
			return;
		}

		info.m_Unlocked = true;
		ValueBroadcaster._Broadcast(ValueBroadcaster.GetIDIndex("INFO_UNLOCKED"), id);

		if (info.m_Type == InfoType.VIP)
		{
			// If no location is found, the method returns early and the free-purchase step below
			// is skipped.
			Location location = Manager.GetLocationManager().GetRandomVIPLocation();
            if (info == null || location == null)
            {
                Debug.LogWarning(" GetRandomVIPLocation() is null ");
                return;
            }
			info.m_VIPLocationID = location.m_ID;
		}

		// Story entries always cost 0 here, so unlocking one buys it immediately.
		if (info.GetCost() <= 0.0f)
		{
			PurchaseInfo(id);
		}
	}

    /// <summary>
    /// Buys whatever story ID is queued for the district; it logs a warning when no entry has that
    /// ID or the purchase fails.
    /// </summary>
    public void ReleaseStoryInfo(District d)
    {
        if (!PurchaseInfo(m_NextStoryIDs[(int)d]))
        {
            Debug.LogWarning("Failed to find anymore email chains to release for district: " + d.ToString());
        }
    }

	public string GetDescription(ModifierType modType, float val)
	{
		return ModifierTypes.GetDescription(modType, val, true);
	}

	/// <summary>
	/// Each group scales val before formatting it into a localised template. The third argument to
	/// GetDescriptionKeyName is the neutral value, 1 for multipliers and 0 for offsets.
	/// </summary>
	[Obsolete]
	public string GetDescriptionOld(ModifierType modType, float val)
	{
		string description = string.Empty;

		switch (modType)
		{
			case ModifierType.DamageMultiplier:
			case ModifierType.AccuracyModifier:
			case ModifierType.EnergyRegenRateMultiplier:
			case ModifierType.StealthEnergyDrainPercent:
			case ModifierType.HealthModifier:
			case ModifierType.AbilityCooldownSpeedMultiplier:
			case ModifierType.SpeedMultiplier:
			case ModifierType.BallisticsDamageMultiplier:
			case ModifierType.PlasmaDamageMultiplier:
			case ModifierType.LaserDamageMultiplier:
			case ModifierType.ExplosiveDamageMultiplier:
			case ModifierType.MeleeDamageMultiplier:
			case ModifierType.BallisticsSoundMultiplier:
			case ModifierType.PlasmaSoundMultiplier:
			case ModifierType.LaserSoundMultiplier:
            case ModifierType.ShieldStunRegenMultiplier:
			case ModifierType.ASlowTime_EnergyDrainMultiplier:
			case ModifierType.HealAuraRadiusMultiplier:
			case ModifierType.AMarkTarget_DamageRecievedMultiplier:
			case ModifierType.ARage_DamageAmountMultiplier:
			case ModifierType.ARage_TimerMultiplier:
			case ModifierType.HijackEnergyDrainPercent:
			case ModifierType.HealSkillCooldownMultiplier:
			case ModifierType.WeaponFireSpeedMultiplier:
			case ModifierType.ASlowTime_AbilityCooldownMultiplier:
			case ModifierType.ASlowTime_DamageMultiplier:
			case ModifierType.ASlowTime_SpeedMultiplier:
            case ModifierType.WeaponRangeMultiplier:
			case ModifierType.AHarden_DamageRecievedMultiplier:
			case ModifierType.AHarden_SpeedMultiplier:
			case ModifierType.AHarden_DurationMultiplier:
			case ModifierType.AHarden_CooldownMultiplier:
			case ModifierType.HealthRegenRateMultiplier:
			case ModifierType.SprintEnergyCostMultiplier:
			case ModifierType.SniperSetupDamageMultiplier:
			case ModifierType.SniperSetupRangeMultiplier:
			case ModifierType.SniperSetupFireSpeedMultiplier:
			case ModifierType.SniperSetupTimeMultiplier:
			case ModifierType.ADrawFire_DamageRecievedMultiplier:
			case ModifierType.PoisonDamageRecievedMultiplier:
			case ModifierType.ARage_RadiusMultiplier:
			case ModifierType.WeaponClipSizeModifier:
			case ModifierType.MaxAmmoMultiplier:
			case ModifierType.DroneDamageMultiplier:
			case ModifierType.WorldScanInfoCostMultiplier:
			case ModifierType.HijackRangeMultiplier:
			case ModifierType.LeadershipAbilityCooldownMultiplier:
			case ModifierType.LeadershipEnergyRegenMultiplier:
				// Multipliers show their distance from 1, so a val of 1.25 formats 0.25 and a val
				// of 0.8 formats 0.2.
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 1.0f)), Mathf.Abs(val - 1.0f));
				break;
			case ModifierType.Armor:
			case ModifierType.HealthOffset:
			case ModifierType.HackerLevel:
			case ModifierType.HardwireLevel:
			case ModifierType.DroneCountIncrease:
			case ModifierType.HealSkillModifier:
			case ModifierType.WorldScanRadiusMultiplier:
			case ModifierType.HijackerLevel:
			case ModifierType.FieldMedic_HealthOffset:
			case ModifierType.DroneHealthOffset:
			case ModifierType.DroneArmorOffset:
			case ModifierType.DroneShieldOffset:
			case ModifierType.ExplosiveAmmoOffset:
			case ModifierType.LeadershipEnergyMaxOffset:
			case ModifierType.JammerModifier:
			case ModifierType.SprintEnergyCostOffset:
            case ModifierType.ASwordSlashDamageMultiplier:
				// Rounded before taking the absolute value, so -3.6 becomes -4 and then shows as
				// 4.
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)), Math.Abs(Mathf.RoundToInt(val)));
				break;
			case ModifierType.HealthRegenRate:
			case ModifierType.ShieldRegenRate:
			case ModifierType.Shield:
			case ModifierType.NanobotHealMultiplier:
			case ModifierType.AccuracyOffset:
			case ModifierType.EnergyMaxOffset:
			case ModifierType.ArmorRegenRateOffset:
			case ModifierType.ASlowTime_AccuracyOffset:
			case ModifierType.FieldMedic_HealthRegenOffset:
			case ModifierType.ThiefMoneyStealAmount:
            case ModifierType.DodgeOffset:
			case ModifierType.ReloadSpeedOffset:
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)), Math.Abs(val));
				break;
			case ModifierType.WeaponCountIncrease:
			case ModifierType.GearSlotIncrease:
			case ModifierType.CanUseZipline:
			case ModifierType.PoisonValveStrength:
			case ModifierType.UseHighVent:
			case ModifierType.UsingProxyHacker:
			case ModifierType.KnockbackResistanceOffset:
				// These templates take no value; the key lookup alone uses val.
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)));
				break;
			case ModifierType.DamagePercentageOffset:
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)), Math.Abs(val - 1.0f));
				break;
			case ModifierType.SpeedOffset:
				// Scaled by ten, so 0.5 shows as 5.
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)), Math.Abs(val * 10.0f));
				break;
			case ModifierType.Penalty_HeavyWeaponMod:
			case ModifierType.Penalty_SniperMod:
			case ModifierType.Penalty_HeavyWeaponSpeedMod:
				// Penalties show how far val falls below 1, so a val of 0.75 shows 0.25.
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 0.0f)), Math.Abs(1.0f - val));
				break;
			case ModifierType.ASlowTime_TimeSpeedMultiplier:
			case ModifierType.EnergyRegenRate:
			case ModifierType.AMarkTarget_TimeMultiplier:
				description = string.Format(TextManager.GetLoc(ModifierTypes.GetDescriptionKeyName(modType, val, 1.0f)), Math.Abs(val));
				break;
			default:
				// Any type not listed above gets a marked string that contains the raw type and
				// value.
				description = "####" + modType + " : " + val;
				break;
		}
		return description;
	}

	/// <summary>
	/// Returns null when no IGetMapToolTipText implementation is found on the object.
	/// </summary>
	public string GetMapLegendText(UID uid)
	{
		IGetMapToolTipText mapIF = uid.gameObject.GetInterface<IGetMapToolTipText>();
		
		if(mapIF != null)
		{
			return mapIF.GetMapLegendText();
		}
	
		//NULL TEXT, object not attached, or no interface implmented
		return null;
	}
}
