/// <summary>
/// How an AI came to have its current target: from the wanted list or from the group search.
/// </summary>
public enum WhereTargetCameFrom
{
    None,
    Wanted,
    FindGroup,
}
