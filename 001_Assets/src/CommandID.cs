/// <summary>
/// Fifteen command identifiers valued 0 through 14 in declaration order, GOTO being the default.
/// </summary>
public enum CommandID
{
	GOTO,
	SHOOT,
	HEADSHOT,
	FOLLOW,
	PICKUPITEM,
	SPRINT,
	REVIVE,
	ATTACK_MOVE,
	STOP,
	USE_CAR,
	EXIT_CAR,
	COMMANDS_WITH_SPECIAL_ID,
	PERFORMABILITY,
	USE_COVER,
	USE_COVER_SPRINT,
}
