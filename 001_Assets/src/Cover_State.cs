/// <summary>
/// Values of the animator's coverState int that StateRunToCover sets on the way to cover. Zero is
/// out of cover, as every other state sets it; five is moving from cover to cover
/// (AnimCoverState.MoveInCover), in which shooting is allowed as in state 0.
/// </summary>
public enum Cover_State
{
	NotInCover = 0,
	InCoverFromInCover = 5,
	OutOfCoverToInCover = 6,
}
