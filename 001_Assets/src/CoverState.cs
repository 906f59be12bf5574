/// <summary>
/// Seven states valued 0 to 6, with None as zero and the default value.
/// </summary>
public enum CoverState
{
	None,
	GoingToCover,
	InCover,
	PopOut,
	CoverShoot,
	PopBack,
	stateincoverCalling,
}
