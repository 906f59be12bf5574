/// <summary>
/// Reasons an entity is kept from rendering; each is one bit of its visibility flags.
/// </summary>
[System.Flags]
public enum RenderDisable
{
    Fog = 1,
    Wonka = 2
}
