/// <summary>
/// Five connection kinds valued 0 to 4, so None is the default zero value.
/// </summary>
public enum ClientConnectionType
{
	None,
	PunchThrough,
	Direct,
	Relay,
	Lan,
}
