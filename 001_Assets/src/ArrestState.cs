/// <summary>
/// Five states valued 0 through 4 in declaration order, with WaitingToBeCollected as the default.
/// </summary>
public enum ArrestState
{
	WaitingToBeCollected,
	BeingEscorted,
	WaitingForOthers,
	Leaving,
	WaitingOutside
}
