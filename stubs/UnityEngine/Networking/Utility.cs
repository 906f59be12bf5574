// Part of the engine stand-in: UnityEngine.Networking.Utility, where the engine keeps the access token of each match
// this process has created or joined for its relay; there is no relay here, so nothing reads the token.
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
	public class Utility
	{
		public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken)
		{
		}
	}
}
