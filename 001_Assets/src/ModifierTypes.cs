/*
 * Maps each ModifierType to a shared ModifierTypeInfo that holds a baseline value, a numeric
 * format, an optional transform applied before display, whether higher values count as better, and
 * whether the modifier is additive or multiplicative. The static entry points look the type up in
 * FormatSpecs and hand the work to that info object. Types with no entry fall back to raw text, or
 * to Multiplicative with a logged warning. Descriptions choose a localized template by comparing
 * the value with the baseline, then insert the absolute, formatted and optionally highlighted
 * value. Deltas are transformed, subtracted, then signed and coloured by benefit.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Static helpers to report PlayerModifiers correctly
/// 
/// </summary>
public static class ModifierTypes
{
	/// <summary>
	/// Helper functions 
	/// </summary>
	private static readonly Func<float, float> VMinusOne = delegate(float value) { return value - 1; };
	/// <summary>
	/// These delegates turn a stored value into the number the player sees. For example, VMulTen
	/// turns 0.35 into 3.5.
	/// </summary>
	private static readonly Func<float, float> VMulTen = delegate(float value) { return value * 10; };
	/// <summary>
	/// Shows a reduction factor as the amount removed, so 0.8 becomes 0.2, which FmtPct renders as
	/// 20 %.
	/// </summary>
	private static readonly Func<float, float> OneMinusV = delegate(float value) { return 1f - value; };
	/// <summary>
	/// Pairs with the 0.5 baseline of SpeedAdjustAsBonus, so 0.75 becomes 0.25, which shows as 25
	/// %.
	/// </summary>
	private static readonly Func<float, float> VMinusHalf = delegate(float value) { return value - .5f; };
	/// <summary>
	/// The % custom specifier multiplies by 100, so 0.25 renders as 25 %. The non-breaking space
	/// keeps the number and the sign on one line.
	/// </summary>
	public static readonly string FmtPct = "0\u00A0%";
	public static readonly string Fmt0Dec = "0";
	/// <summary>
	/// "#" places are optional, so 2.50 renders as 2.5 and 3.0 renders as 3.
	/// </summary>
	public static readonly string Fmt1Dec = "0.#";
	public static readonly string Fmt2Dec = "0.##";

	/// <summary>
	/// Here are the types of Baseline values and and formattings
	/// </summary>
	public static readonly ModifierTypeInfo Base0VPct = new ModifierTypeInfo(FmtPct, 0f);
	/// <summary>
	/// The second argument is the baseline that GetDescriptionKeyName compares against to choose
	/// _INC or _DEC. Entries without an explicit category get Multiplicative from the constructor's
	/// default, and GetModifierCategory reports that value.
	/// </summary>
	public static readonly ModifierTypeInfo Base0V0DecAdd = new ModifierTypeInfo(Fmt0Dec, 0f, modifierCategory: ModifierTypeCategory.Additive);
	public static readonly ModifierTypeInfo Base0V1DecAdd = new ModifierTypeInfo(Fmt1Dec, 0f, modifierCategory: ModifierTypeCategory.Additive);
	public static readonly ModifierTypeInfo Base0V2DecAdd = new ModifierTypeInfo(Fmt2Dec, 0f, modifierCategory: ModifierTypeCategory.Additive);
	public static readonly ModifierTypeInfo Base0V1Dec = new ModifierTypeInfo(Fmt1Dec, 0f, modifierCategory: ModifierTypeCategory.Multiplicative);
	public static readonly ModifierTypeInfo Base0V2Dec = new ModifierTypeInfo(Fmt2Dec, 0f, modifierCategory: ModifierTypeCategory.Multiplicative);
	/// <summary>
	/// The baseline is 0 but the display subtracts one. A raw value of 1.3 shows as 30 %, and
	/// because 1.3 is not below 0 it uses the _INC key.
	/// </summary>
	public static readonly ModifierTypeInfo Base0VMinus1BasePctAdd = new ModifierTypeInfo(FmtPct, 0f, descInputFunc: VMinusOne, modifierCategory: ModifierTypeCategory.Additive);
	public static readonly ModifierTypeInfo Base0VMul10 = new ModifierTypeInfo(Fmt2Dec, 0f, descInputFunc: VMulTen);
	public static readonly ModifierTypeInfo Base0OneMinusVPct = new ModifierTypeInfo(FmtPct, 0f, descInputFunc: OneMinusV);
	/// <summary>
	/// Setting higherIsBetter to false swaps green and red in FormatDelta; it does not change the
	/// text itself.
	/// </summary>
	public static readonly ModifierTypeInfo Base0OneMinusVPctInv = new ModifierTypeInfo(FmtPct, 0f, descInputFunc: OneMinusV, higherIsBetter: false);
	public static readonly ModifierTypeInfo Base0V0Dec = new ModifierTypeInfo(Fmt0Dec, 0f);


	public static readonly ModifierTypeInfo Base1V0DecAdd = new ModifierTypeInfo(Fmt0Dec, 1f, modifierCategory: ModifierTypeCategory.Additive);
	public static readonly ModifierTypeInfo Base1VPct = new ModifierTypeInfo(FmtPct, 1f);
	/// <summary>
	/// A multiplier of 0.9 is below baseline 1, so it picks the _DEC key and displays Abs(0.9 - 1),
	/// which is 10 %.
	/// </summary>
	public static readonly ModifierTypeInfo Base1VMinus1Pct = new ModifierTypeInfo(FmtPct, 1f, VMinusOne);
	public static readonly ModifierTypeInfo Base1VMinus1PctInv = new ModifierTypeInfo(FmtPct, 1f, VMinusOne, higherIsBetter: false);
	public static readonly ModifierTypeInfo Base1VPctInv = new ModifierTypeInfo(FmtPct, 1f, higherIsBetter: false);
	public static readonly ModifierTypeInfo Base1OneMinusVPct = new ModifierTypeInfo(FmtPct, 1f, OneMinusV);
	/// <summary>
	/// With baseline 0.5, a value of 0.75 picks _INC and shows as 25 %, while 0.4 picks _DEC and
	/// shows as 10 %.
	/// </summary>
	public static readonly ModifierTypeInfo SpeedAdjustAsBonus = new ModifierTypeInfo(FmtPct, .5f, VMinusHalf);
	/// <summary>
	/// Q: Which ModifierType uses which format?
	/// A: here
	/// </summary>
	public static readonly Dictionary<ModifierType, ModifierTypeInfo> FormatSpecs = new Dictionary<ModifierType, ModifierTypeInfo>
	{
		{ModifierType.DamageMultiplier, Base1VMinus1Pct},
		{ModifierType.LaserDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.PlasmaDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.BallisticsDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.MeleeDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.WeaponRangeMultiplier, Base1VMinus1Pct},
		{ModifierType.AccuracyModifier, Base1VMinus1Pct},
		{ModifierType.WeaponFireSpeedMultiplier, Base1VMinus1Pct},
		{ModifierType.SniperSetupRangeMultiplier, Base1VMinus1Pct},
		{ModifierType.SniperSetupFireSpeedMultiplier, Base1VMinus1Pct},
		{ModifierType.SniperSetupDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.SniperSetupTimeMultiplier, Base1VMinus1Pct},
		{ModifierType.BallisticsSoundMultiplier, Base1VMinus1Pct},
		{ModifierType.LaserSoundMultiplier, Base1VMinus1Pct},
		{ModifierType.PlasmaSoundMultiplier, Base1VMinus1Pct},
		{ModifierType.HealthModifier, Base1VMinus1Pct},
		{ModifierType.HealthRegenRateMultiplier, Base1VMinus1Pct},
		{ModifierType.HealAuraRadiusMultiplier, Base1VMinus1Pct},
		{ModifierType.ShieldStunRegenMultiplier, Base1VMinus1Pct},
		{ModifierType.HijackEnergyDrainPercent, Base1VMinus1Pct},
		{ModifierType.AbilityCooldownSpeedMultiplier, Base1VMinus1Pct},
		{ModifierType.SpeedMultiplier, Base1VMinus1Pct},
		{ModifierType.SprintEnergyCostMultiplier, Base1VMinus1Pct},
		{ModifierType.ASlowTime_EnergyDrainMultiplier, Base1VMinus1PctInv},
		{ModifierType.ASlowTime_AbilityCooldownMultiplier, Base1VMinus1Pct},
		{ModifierType.ASlowTime_DamageMultiplier, Base1VMinus1Pct},
		{ModifierType.ASlowTime_SpeedMultiplier, Base1VMinus1Pct},
		{ModifierType.AMarkTarget_DamageRecievedMultiplier, Base1VMinus1Pct},
		{ModifierType.ADrawFire_DamageRecievedMultiplier, Base1VMinus1PctInv},
		{ModifierType.EnergyRegenRateMultiplier, Base1VMinus1Pct},
		{ModifierType.AHarden_CooldownMultiplier, Base1VMinus1Pct},
		{ModifierType.AHarden_DamageRecievedMultiplier, Base1VMinus1PctInv},
		{ModifierType.AHarden_DurationMultiplier, Base1VMinus1Pct},
		{ModifierType.AHarden_SpeedMultiplier, Base1VPct},
		{ModifierType.ExplosiveDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.StealthEnergyDrainPercent, Base1VMinus1PctInv},
		{ModifierType.ARage_DamageAmountMultiplier, Base1VMinus1Pct},
		{ModifierType.ARage_RadiusMultiplier , Base0V0Dec},
		{ModifierType.ARage_TimerMultiplier, Base0V0Dec},
		{ModifierType.LeadershipAbilityCooldownMultiplier, Base1VMinus1Pct},
		{ModifierType.LeadershipEnergyRegenMultiplier, Base1VMinus1Pct},
		{ModifierType.HealSkillCooldownMultiplier, Base1VMinus1PctInv},
		{ModifierType.WorldScanInfoCostMultiplier, Base1VMinus1PctInv},
		{ModifierType.DroneDamageMultiplier, Base1VMinus1Pct},
		{ModifierType.HijackRangeMultiplier, Base1V0DecAdd},
		{ModifierType.MaxAmmoMultiplier, Base1VMinus1Pct},
		{ModifierType.PoisonDamageRecievedMultiplier, Base1VMinus1Pct},
		{ModifierType.WeaponClipSizeModifier, Base1VMinus1Pct},
		{ModifierType.HardwireTimeMultiplier, Base1OneMinusVPct},
		
		{ModifierType.HealthOffset, Base0V0DecAdd},
		{ModifierType.Armor, Base1V0DecAdd},
		{ModifierType.HackerLevel, Base1V0DecAdd},
		{ModifierType.HardwireLevel, Base1V0DecAdd},
		{ModifierType.HijackerLevel, Base1V0DecAdd},
		{ModifierType.ExplosiveAmmoOffset, Base1V0DecAdd},
		{ModifierType.LeadershipEnergyMaxOffset, Base1V0DecAdd},
		{ModifierType.FieldMedic_HealthOffset, Base1V0DecAdd},
		{ModifierType.WorldScanRadiusMultiplier, Base1V0DecAdd},
		{ModifierType.HealSkillModifier, Base1VMinus1Pct},
		{ModifierType.DroneHealthOffset, Base1V0DecAdd},
		{ModifierType.DroneShieldOffset, Base1V0DecAdd},
		{ModifierType.DroneArmorOffset, Base1V0DecAdd},
		{ModifierType.DroneCountIncrease, Base1V0DecAdd},
		{ModifierType.JammerModifier,Base1V0DecAdd},
		{ModifierType.ASwordSlashDamageMultiplier, Base1V0DecAdd},
		{ModifierType.SprintEnergyCostOffset, Base1V0DecAdd},

		{ModifierType.HealthRegenRate, Base0V2DecAdd},
		{ModifierType.ArmorRegenRateOffset, Base0V1DecAdd},
		{ModifierType.Shield, Base0V0DecAdd},
		{ModifierType.ShieldRegenRate, Base0V0DecAdd},
		{ModifierType.ASlowTime_AccuracyOffset, Base0VPct},
		{ModifierType.NanobotHealMultiplier, Base0V2DecAdd},
		{ModifierType.FieldMedic_HealthRegenOffset, Base0V1DecAdd},
		{ModifierType.ThiefMoneyStealAmount, Base0VPct},
		{ModifierType.ReloadSpeedOffset, Base0VPct},
		{ModifierType.DodgeOffset, Base0VPct}, 
		{ModifierType.EnergyMaxOffset, Base0V0DecAdd},
		{ModifierType.GearSlotIncrease, Base0V0DecAdd},
		{ModifierType.WeaponCountIncrease, Base0V0DecAdd},
		{ModifierType.UseHighVent, Base0V0DecAdd},
		{ModifierType.PoisonValveStrength, Base0V0DecAdd},
		{ModifierType.KnockbackResistanceOffset, Base0V0DecAdd},
		{ModifierType.UsingProxyHacker,Base0V0DecAdd},
		{ModifierType.CanUseZipline, Base0V0DecAdd},
		{ModifierType.EnergyRegenRate, Base0V2DecAdd},
		{ModifierType.DamagePercentageOffset, Base0VMinus1BasePctAdd},
		{ModifierType.SpeedOffset, Base0VPct},
		{ModifierType.Penalty_HeavyWeaponMod, Base0OneMinusVPctInv},
		{ModifierType.Penalty_HeavyWeaponSpeedMod, Base0OneMinusVPctInv},
		{ModifierType.Penalty_SniperMod, Base0OneMinusVPctInv},
		{ModifierType.AMarkTarget_TimeMultiplier, Base0V0DecAdd},
		{ModifierType.ASlowTime_TimeSpeedMultiplier, Base1VPctInv},
		{ModifierType.AccuracyOffset, Base0VPct}
	};

	/// <summary>
	/// Key for Format String or similar things for a specific format value
	/// </summary>
	public static string GetDescriptionKeyName(ModifierType modType, float val, float baseVal = 1)
	{
		// A value equal to the baseline counts as an increase. For example, HealthModifier at 0.8
		// with baseline 1 yields MOD_HealthModifier_DEC, because the enum is written by its name.
		string valStr = val < baseVal ? "_DEC" : "_INC";
		return string.Format("{0}{1}{2}", "MOD_", modType, valStr);
	}

	/// <summary>
	/// The highlight parameter is not passed here, so the known-type result is coloured by default.
	/// The transform runs only when applyInputFunc is true.
	/// </summary>
	public static string FormatValue(ModifierType modType, float value, bool applyInputFunc = false)
	{
		ModifierTypeInfo spec;
		if (FormatSpecs.TryGetValue(modType, out spec))
		{
			return spec.FormatValue(value, applyInputFunc: applyInputFunc);
		}
		else
		{
			// Unknown types are converted with the thread's current culture rather than the
			// TextManager culture used by ModifierTypeInfo.
			return string.Empty + value;
		}
	}

	/// <summary>
	/// Without an entry, only the first value is returned as plain text, with no difference taken
	/// and no colour applied.
	/// </summary>
	public static string FormatDelta(ModifierType modType, float value, float value2, bool colorCode = true)
	{
		ModifierTypeInfo spec;
		if (FormatSpecs.TryGetValue(modType, out spec))
		{
			return spec.FormatDelta(value, value2, colorCode);
		}
		else
		{
			return string.Empty + value;
		}
	}

	/// <summary>
	/// Given that we have the baseline value known we can provide a nice description to the user
	/// </summary>
	public static string GetDescription(ModifierType modType, float val, bool highlight = true)
	{
		ModifierTypeInfo spec;
		if (FormatSpecs.TryGetValue(modType, out spec))
		{
			return spec.GetDescription(modType, val, highlight);
		}
		else
		{
			// The "####" prefix marks text produced for a type that has no entry in FormatSpecs.
			return "####" + modType + " : " + val;
		}
	}

	public static ModifierTypeCategory GetModifierCategory(ModifierType modType)
	{
		ModifierTypeInfo spec;
		if (FormatSpecs.TryGetValue(modType, out spec))
		{
			return spec.ModifierCategory;
		}
		// The warning is logged on every call for an unmapped type, not only on the first one.
		UnityEngine.Debug.LogWarning(string.Format("No format specifier for {0} found returning {1} for category", modType, ModifierTypeCategory.Multiplicative));
		return ModifierTypeCategory.Multiplicative;
	}

	/// <summary>
	/// Wraps a modifier info object
	/// </summary>
	public class ModifierTypeInfo
	{
		/// <summary>
		/// Each instance is shared by many dictionary entries, so assigning this public field
		/// changes the output for every ModifierType that uses the same instance.
		/// </summary>
		public string m_FormatSpec;

		private readonly float m_BaseValue;
		private readonly Func<float, float> m_DescInputFunc;
		/// <summary>
		/// The colour is read once, when the static instances are built. Color.clear turns
		/// highlighting off in FormatValue.
		/// </summary>
		private readonly UnityEngine.Color m_ColorHighlight = TextManager.TextHighlight;
		private readonly bool m_HigherIsBetter;
		private readonly ModifierTypeCategory m_ModifierCategory;

		/// <summary>
		/// The defaults are: no transform, higher is better, and Multiplicative.
		/// </summary>
		public ModifierTypeInfo(string formatSpec, float baseValue, Func<float, float> descInputFunc = null, bool higherIsBetter = true,
			ModifierTypeCategory modifierCategory = ModifierTypeCategory.Multiplicative)
		{
			this.m_FormatSpec = formatSpec;
			this.m_BaseValue = baseValue;
			this.m_DescInputFunc = descInputFunc;
			this.m_HigherIsBetter = higherIsBetter;
			this.m_ModifierCategory = modifierCategory;
		}

		public ModifierTypeCategory ModifierCategory
		{
			get
			{
				return this.m_ModifierCategory;
			}
		}

		public float BaseValue
		{
			get
			{
				return this.m_BaseValue;
			}
		}

		public string FormatValue(float value, bool highlight = true, bool applyInputFunc = false)
		{
			// GetDescription asks for the transform here. FormatDelta does not, because GetDelta
			// has already applied it to both inputs.
			if (applyInputFunc && this.m_DescInputFunc != null)
			{
				value = this.m_DescInputFunc(value);
			}

			// The sign is dropped here. Direction comes from the _INC/_DEC template or from the
			// +/- prefix in FormatDelta, so a value of -0.1 renders as 10 % in both cases.
			value = UnityEngine.Mathf.Abs(value);
			// Builds a composite format such as "{0:0.#}", or a plain "{0}" when no spec is set.
			var format = "{0" + (!string.IsNullOrEmpty(this.m_FormatSpec) ? ":" + this.m_FormatSpec : string.Empty) + "}";
			var ret = string.Format(
				TextManager.Get().CurrentCultureInfo,
				format,
				value);
			if (highlight && this.m_ColorHighlight != UnityEngine.Color.clear)
			{
				return Utils.ColorText(ret, this.m_ColorHighlight);
			}
		    else
		    {
		        return ret;
		    }

		}

		public string GetDescription(ModifierType modType, float val, bool highlight = true)
		{
			// The key uses this instance's baseline, not the default of 1, and the localized
			// template is expected to contain a {0} placeholder for the value.
			string format = TextManager.GetLoc(GetDescriptionKeyName(modType, val, this.m_BaseValue));
			var ret = string.Format(
				TextManager.Get().CurrentCultureInfo,
				format,
				this.FormatValue(val, highlight, applyInputFunc: true));
			return ret;
		}

		public string FormatDelta(float value1, float value2, bool colorCoded = true)
		{
			// Example with Base1VMinus1PctInv: value1 1.2 and value2 1.0 give 0.2 - 0, which is
			// 0.2. That renders as "+20 %" in red, because lower is better for that entry.
			var delta = this.GetDelta(value1, value2);
			if (colorCoded)
			{
				// A delta of exactly zero matches neither branch and falls through to an
				// uncoloured "0" in the entry's format.
				if (delta > 0)
				{
					return Utils.ColorText("+" + this.FormatValue(delta, highlight: false), this.m_HigherIsBetter ? UnityEngine.Color.green : UnityEngine.Color.red);
				}
				else if (delta < 0)
				{
					// FormatValue returns the magnitude, so the "-" has to be added here. When
					// colour is off, the sign is lost entirely.
					return Utils.ColorText("-" + this.FormatValue(delta, highlight: false), this.m_HigherIsBetter ? UnityEngine.Color.red : UnityEngine.Color.green);
				}
			}
			return this.FormatValue(delta, highlight: false);
		}

		private float GetDelta(float value1, float value2)
		{
			if (this.m_DescInputFunc != null)
			{
				// For the offset transforms, this equals the raw difference. OneMinusV flips the
				// sign, so 0.8 against 0.9 gives +0.1, and VMulTen scales the difference by ten.
				return this.m_DescInputFunc(value1) - this.m_DescInputFunc(value2);
			}
			return value1 - value2;
		}
	}
}
