/// <summary>
/// Three modes valued 0, 1 and 2, with Additive as the default zero value.
/// </summary>
public enum DrawMode
{
	Additive,
	Subtractive,
	Detail,
}
