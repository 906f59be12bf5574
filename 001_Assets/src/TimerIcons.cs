/// <summary>
/// Index into UIManager.m_EntityTimerSprites; NONE is last so that it finds no sprite.
/// </summary>
public enum TimerIcons
{
    Hacking,
    HackDepleting,
    Hijacking,
    Stunned,
    Suspicious,
    SuspiciousDepleting,
    SuspiciousStalled,
    CallingReinforcements,
    PlaceItem,
    NONE
}
