/// <summary>
/// Where an AI's navigation stands: NONE when standing (also after arriving), CALCING while a path
/// is being worked out, SUCCESS while following a found path, STOPPING on the last stretch, WAIT
/// when held (at a door), FAILED when no path was found.
/// </summary>
public enum NavStatus
{
    NONE = 0,
    CALCING,
    SUCCESS,
    STOPPING,
    WAIT,
    FAILED,

    None = NONE,
    none = NONE,
    STATIONARY = NONE,
    K_AT_TARGET = NONE,
    NAV_COMPLETE = NONE,
    FAIL = FAILED,
}
