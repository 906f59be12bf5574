// Part of the engine stand-in: UnityEngine.Networking.Utility, which keeps the access token of each
// match this process has created or joined.
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
	public class Utility
	{
		private static readonly Dictionary<NetworkID, NetworkAccessToken> ms_DictTokens = new Dictionary<NetworkID, NetworkAccessToken>();

		public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken)
		{
			ms_DictTokens[netId] = accessToken;
		}
	}
}
