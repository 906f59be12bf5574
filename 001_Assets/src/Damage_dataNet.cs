/*
 * Compact network form of Damage_data: five boolean flags are packed into one byte, knockback into
 * one uint, damage and emp into fixed-point longs, and radius into tenths held in an int. ValueOf
 * builds a value from a Damage_data, or returns the shared None for null. DamageData turns a value
 * back into a Damage_data unless the IsNull flag is set.
 */
using UnityEngine;

public struct Damage_dataNet
{
	//
	// Properties
	//
	public Damage_data DamageData {
		// Returns null for a value built from null, such as None, so a round trip through ValueOf
		// keeps null as null.
		get {
			Damage_data result;
			if (this.IsNull)
			{
				result = null;
			}
			else
			{
				result = new Damage_data(this);
			}
			return result;
		}
	}

	public Vector3 Knockback {
		get {
			// Bit 0 of m_KnockBackValue marks a nonzero vector; when it is clear the component
			// fields are never read.
			bool zeroKnockBack = this.ZeroKnockBack;
			Vector3 result;
			if (zeroKnockBack)
			{
				result = Vector3.zero;
			}
			else
			{
				result = new Vector3(Damage_dataNet.UnpackKnockBackComponent(Utils.GetBitsValue(Damage_dataNet.XStart, Damage_dataNet.FieldLen, this.m_KnockBackValue)), Damage_dataNet.UnpackKnockBackComponent(Utils.GetBitsValue(Damage_dataNet.YStart, Damage_dataNet.FieldLen, this.m_KnockBackValue)), Damage_dataNet.UnpackKnockBackComponent(Utils.GetBitsValue(Damage_dataNet.ZStart, Damage_dataNet.FieldLen, this.m_KnockBackValue)));
			}
			return result;
		}
		set {
			if (value == Vector3.zero)
			{
				this.m_KnockBackValue = 0u;
			}
			else
			{
				// Assigning 1 first wipes any old component bits and sets the nonzero marker
				// before the three fields are written.
				this.m_KnockBackValue = 1u;
				this.m_KnockBackValue = Utils.SetBits(Damage_dataNet.XStart, Damage_dataNet.FieldLen, Damage_dataNet.ClampAndPackKnockBackComponent(value.x), this.m_KnockBackValue);
				this.m_KnockBackValue = Utils.SetBits(Damage_dataNet.YStart, Damage_dataNet.FieldLen, Damage_dataNet.ClampAndPackKnockBackComponent(value.y), this.m_KnockBackValue);
				this.m_KnockBackValue = Utils.SetBits(Damage_dataNet.ZStart, Damage_dataNet.FieldLen, Damage_dataNet.ClampAndPackKnockBackComponent(value.z), this.m_KnockBackValue);
			}
		}
	}

	public bool RicochetAndDecals {
		get {
			return this.IsSet(Damage_dataNet.RicochetAndDecalsIdx);
		}
		set {
			this.Set(Damage_dataNet.RicochetAndDecalsIdx, value);
		}
	}

	public bool HasDoneXp {
		get {
			return this.IsSet(Damage_dataNet.HasDoneXpIdx);
		}
		set {
			this.Set(Damage_dataNet.HasDoneXpIdx, value);
		}
	}

	public bool IsNull {
		get {
			return this.IsSet(Damage_dataNet.IsNullIdx);
		}
		set {
			this.Set(Damage_dataNet.IsNullIdx, value);
		}
	}

	public bool PerfectShot {
		get {
			return this.IsSet(Damage_dataNet.PerfectShotIdx);
		}
		set {
			this.Set(Damage_dataNet.PerfectShotIdx, value);
		}
	}

	public bool SendMessage {
		get {
			return this.IsSet(Damage_dataNet.SendMessageIdx);
		}
		set {
			this.Set(Damage_dataNet.SendMessageIdx, value);
		}
	}

	public float Damage {
		get {
			// damage holds a fixed-point count scaled by Damage_data.DmgDivisor; the setter's cast
			// truncates toward zero, so precision finer than one unit of the divisor is lost.
			return this.damage / Damage_data.DmgDivisor;
		}
		set {
			this.damage = (long)(value * Damage_data.DmgDivisor);
		}
	}

	public float Emp {
		get {
			return this.emp / Damage_data.DmgDivisor;
		}
		set {
			this.emp = (long)(value * Damage_data.DmgDivisor);
		}
	}

	public float Radius {
		get {
			return (float)this.m_Radius / Damage_dataNet.RadiusCompressionMultiplayer;
		}
		set {
			// Radius is kept in tenths: 1.25 becomes 12 and reads back as 1.2, so the check below
			// logs a warning.
			this.m_Radius = (int)(value * Damage_dataNet.RadiusCompressionMultiplayer);
			if (this.Radius != value)
			{
				Debug.LogWarning("Net damage radius data truncated.");
			}
		}
	}

	//
	// Static Fields
	//
	public static readonly Damage_dataNet None = new Damage_dataNet(null);

	//
	// Static Methods
	//
	private static uint ClampAndPackKnockBackComponent(float _value)
	{
		// Components are clamped to [-10, 10], shifted to [0, 20] and scaled by 51, giving
		// 0..1020, which fits in a 10-bit field. Example: 2.5 becomes 12.5 * 51 = 637.5, truncated
		// to 637; unpacking gives 637 / 51 - 10, about 2.49.
		float value = Mathf.Clamp(_value, -Damage_dataNet.KnockBackRange, Damage_dataNet.KnockBackRange);
		float num = value + Damage_dataNet.KnockBackRange;
		return (uint)(num * Damage_dataNet.KnockBackMul);
	}

	private static float UnpackKnockBackComponent(uint _value)
	{
		float num = (float)_value / Damage_dataNet.KnockBackMul;
		return num - Damage_dataNet.KnockBackRange;
	}

	//
	// Fields
	//
	private const int RicochetAndDecalsIdx = 0;

	/// <summary>
	/// Flag indices are bit positions in m_Flags, read and written through IsSet and Set; indices 0
	/// to 4 are taken.
	/// </summary>
	private const int HasDoneXpIdx = 1;

	private const int IsNullIdx = 2;

	private const int PerfectShotIdx = 3;

	private const int SendMessageIdx = 4;

	private const float RadiusCompressionMultiplayer = 10f;

	private const int KnockBackRange = 10;

	private const int KnockBackMul = 51;

	private const int FieldLen = 10;

	/// <summary>
	/// Bit 0 is the nonzero marker, so the three FieldLen-wide components start at bits 1, 11 and
	/// 21 and end at bit 30.
	/// </summary>
	private const int XStart = 1;

	private const int YStart = 11;

	private const int ZStart = 21;

	public byte m_DamageType;

	public long damage;

	public long emp;

	/// <summary>
	/// The perpetrator's SNID from GetSNID, or 0 when there is none.
	/// </summary>
	public long m_NetPerp;

	public int m_Radius;

	public int m_Kills;

	public byte m_Flags;

	public uint m_KnockBackValue;

	//
	// Methods
	//
	private Damage_dataNet(Damage_data _data) : this()
	{
		// The null branch sets IsNull and fills neutral defaults; these are the values None
		// carries.
		if (_data == null)
		{
			this.IsNull = true;
			this.m_DamageType = 1;
			this.Damage = 0f;
			this.Emp = 0f;
			this.Knockback = Vector3.zero;
			this.PerfectShot = false;
			this.Radius = 0f;
			this.m_Kills = 0;
			this.RicochetAndDecals = false;
			this.HasDoneXp = false;
			this.m_NetPerp = 0L;
			this.SendMessage = true;
		}
		else
		{
			this.IsNull = false;
			// checked makes a damage type outside 0..255 throw OverflowException instead of
			// wrapping.
			this.m_DamageType = checked((byte)_data.m_DamageType);
			this.Damage = _data.Damage;
			this.Emp = _data.Emp;
			this.Knockback = _data.m_Knockback;
			this.PerfectShot = _data.m_PerfectShot;
			this.Radius = _data.m_Radius;
			this.m_Kills = _data.m_Kills;
			this.RicochetAndDecals = _data.m_RicochetAndDecals;
			this.SendMessage = _data.m_SendMessage;
			this.HasDoneXp = _data.m_HasDoneXP;
			if (_data.m_Perp != null)
			{
				this.m_NetPerp = _data.m_Perp.GetSNID();
			}
			else
			{
				this.m_NetPerp = 0L;
			}
		}
	}

	public static Damage_dataNet ValueOf(Damage_data _data)
	{
		Damage_dataNet result;
		// Null input returns the shared None instead of building a new value.
		if (_data != null)
		{
			result = new Damage_dataNet(_data);
		}
		else
		{
			result = Damage_dataNet.None;
		}
		return result;
	}

	private bool IsSet(int _flagIdx)
	{
		return Utils.IsSet(_flagIdx, this.m_Flags);
	}

	private void Set(int _flagIdx, bool _value)
	{
		Utils.Set(_flagIdx, _value, ref this.m_Flags);
	}

	private bool ZeroKnockBack {
		get {
			return (this.m_KnockBackValue & 1u) == 0u;
		}
	}
}
