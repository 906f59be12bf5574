/// <summary>
/// What squad members are busy with, counted a squad so that not all of them do it at once. Used
/// as indexes into the squad's six action slots.
/// </summary>
public enum SquadActions
{
    SHOOTING = 0,
    MOVING_TO_COVER = 1,
    CALLING_REINFORCEMENTS = 2,
    ID_SCAN = 3,
}
