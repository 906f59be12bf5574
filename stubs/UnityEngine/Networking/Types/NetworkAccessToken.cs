// Part of the engine stand-in: UnityEngine.Networking.Types.NetworkAccessToken, the token the
// matchmaking service hands out for a match (nothing here reads it).
namespace UnityEngine.Networking.Types
{
	public class NetworkAccessToken
	{
		public NetworkAccessToken(string strArray)
		{
		}
	}
}
