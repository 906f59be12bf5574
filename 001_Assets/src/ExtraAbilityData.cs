/// <summary>
/// Value-type bundle holding a single sprint flag, copied on assignment.
/// </summary>
public struct ExtraAbilityData
{
	public bool m_Sprint;
}
