/// <summary>
/// Districts valued 1 to 7 after NONE at zero, and COUNT equals 8, including NONE.
/// </summary>
public enum District
{
	NONE,
	RedLight,
	Industrial,
	Grid,
	CBD,
	Afluent,
	Tutorial,
	BossFight,
	COUNT,
}
