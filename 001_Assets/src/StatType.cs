/// <summary>
/// The needs a character's Stats track, as indexes into Stats.m_ChangingStats (each from 0 to 1,
/// draining over time). TOILET is 6, the last of the seven.
/// </summary>
public enum StatType
{
	CAFFEINE,
	INSPIRATION,
	HUNGRY,
	WORK,
	THIRSTY,
	NICOTINE,
	TOILET,
}
