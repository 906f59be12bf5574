/// <summary>
/// Thirteen audio cue identifiers valued 0 through 12, with no count member at the end.
/// </summary>
public enum CorpAudio
{
	MovingArrested,
	EndArrest,
	StartCombat,
	StartCallingReinforcements,
	SuccessCallingReinforcements,
	Suspicious,
	StopSearch,
	AgentKilled,
	GenericBanterAffirmitive,
	HostileInbound,
	Grenade,
	SuspectMoving,
	PinnedDown,
	
}
