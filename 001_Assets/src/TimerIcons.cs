/// <summary>
/// Index into UIManager.m_EntityTimerSprites; NONE, the default, is no timer.
/// </summary>
public enum TimerIcons
{
    NONE,
    Hacking,
    HackDepleting,
    Hijacking,
    Stunned,
    Suspicious,
    SuspiciousDepleting,
    SuspiciousStalled,
    CallingReinforcements,
    PlaceItem
}
