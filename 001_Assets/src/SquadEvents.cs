/// <summary>
/// Things that happened to a squad (or a whole group), kept by time so that their age can be asked.
/// Used as indexes into the squad's six event slots.
/// </summary>
public enum SquadEvents
{
    AOE_ATTACK = 0,
    SHOT_ENEMY = 1,
    CHARGE_ATTACK = 2,
    ATTEMPT_TO_CALL_REINFORCEMENTS = 3,
    CALLED_REINFORCEMENTS = 4,
}
