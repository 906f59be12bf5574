/// <summary>
/// How modifiers of one type combine: added together, or multiplied together.
/// </summary>
public enum ModifierTypeCategory
{
	Additive,
	Multiplicative
}
