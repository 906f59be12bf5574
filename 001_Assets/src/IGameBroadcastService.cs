/// <summary>
/// Starts and stops broadcasting a hosted match described by an IGameMatch.
/// </summary>
public interface IGameBroadcastService
{
	void StartServerBroadcast(IGameMatch matchDetails);
	void StopServerBroadcast();
}
