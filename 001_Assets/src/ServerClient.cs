/// <summary>
/// Player IDs run from 0 to kNumClients - 1, one for each player slot of a game.
/// </summary>
public enum ServerClient
{
	kNumClients = 4,
}
