/// <summary>
/// How two groups stand towards each other.
/// </summary>
public enum RelationshipType
{
    Neutral,
    Ally,
    Enemies,
}
