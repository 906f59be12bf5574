/// <summary>
/// Index into UIManager.m_EntityTrackerSprites.
/// </summary>
public enum TrackerIcons
{
    Hacked,
    HasItems
}
