/// <summary>
/// How fast an AI moves. Sent over the network as its number and compared by order: the charges
/// come after SPRINT, and everything above RUN is faster than a run.
/// </summary>
public enum MoveType
{
    NONE = 0,
    WALK = 1,
    RUN = 2,
    SPRINT = 3,
    SHOLDER_CHARGE = 4,
    NINJA_CHARGE = 5,

    Run = RUN,
    Sprint = SPRINT,
}
