/// <summary>
/// Seven stat kinds valued 0 to 6, and MAX, last, equals 7, the count before it.
/// </summary>
public enum ChangingStats
{
	FOOD,
	DRINK,
	RELAXED,
	SEX,
	EXCITEMENT,
	SAFETY,
	EMPTY_BLADDER,
	MAX,
	
}
