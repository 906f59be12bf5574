/*
 * Defines fixed suspicion values for movement, weapons, actions and the two alarm levels, plus a
 * record of an animation flag to set later, named either by string or by hash.
 */
using UnityEngine;

public class Suspicion
{
	public const float OffsetRun = 10;
	public const float OffsetSprint = 20;
	public const float OffsetPistolOut = 40;
	public const float OffsetHeavyOut = 80;
	public const float OffsetHacking = 50;
	public const float Tresspassing = 81;// your within a deny-zones your sus instantly goes to max...
	public const float Hijacking = 80;
	public const float SpikeShoot = 20;
	public const float SpikeBump = 45;
	public const float SpikeRevive = 50;
	public const float MID_ALARM = 50;
	public const float HIGH_ALARM = 100;
}

public class DelayAnimSetting
{
	public string m_Name;
	public int m_NameHash;
	public bool m_Value;
	public int m_Delay;
	/// <summary>
	/// Either constructor fills only one of name and hash, leaving the other empty or zero, and
	/// both start the delay at 2.
	/// </summary>
	public DelayAnimSetting(string name,bool val)
	{
		m_Name=name;
		m_Value=val;
		m_Delay=2;
		m_NameHash=0;
	}

	public DelayAnimSetting(int nameHash,bool val)
	{
		m_Name=string.Empty;
		m_Value=val;
		m_Delay=2;
		m_NameHash=nameHash;
	}
}
