// Part of the engine stand-in: UnityEngine.Networking.Match.MatchInfo, what a client needs to connect
// to a created or joined match.
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
	public class MatchInfo
	{
		public MatchInfo(CreateMatchResponse matchResponse)
		{
			address = matchResponse.address;
			port = matchResponse.port;
			networkId = matchResponse.networkId;
		}

		public MatchInfo(JoinMatchResponse matchResponse)
		{
			address = matchResponse.address;
			port = matchResponse.port;
			networkId = matchResponse.networkId;
		}

		public string address { get; private set; }
		public int port { get; private set; }
		public NetworkID networkId { get; private set; }
	}
}
