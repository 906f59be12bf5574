// Part of the engine stand-in: the answers of the engine's matchmaking service
// (UnityEngine.Networking.Match): BasicResponse, CreateMatchResponse, JoinMatchResponse,
// ListMatchResponse and the MatchDesc of a listed match.
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
	public abstract class Response
	{
		public bool success { get; set; }
		public string extendedInfo { get; set; }

		public override string ToString()
		{
			return string.Format("[{0}]-success:{1}-extendedInfo:{2}", GetType().Name, success, extendedInfo);
		}
	}

	public class BasicResponse : Response
	{
	}

	public class CreateMatchResponse : BasicResponse
	{
		public string address { get; set; }
		public int port { get; set; }
		public NetworkID networkId { get; set; }
		public string accessTokenString { get; set; }
	}

	public class JoinMatchResponse : BasicResponse
	{
		public string address { get; set; }
		public int port { get; set; }
		public NetworkID networkId { get; set; }
		public string accessTokenString { get; set; }
		public NodeID nodeId { get; set; }
	}

	public class MatchDesc
	{
		public NetworkID networkId { get; set; }
		public string name { get; set; }
		public int maxSize { get; set; }
		public int currentSize { get; set; }
	}

	public class ListMatchResponse : BasicResponse
	{
		public List<MatchDesc> matches { get; set; } = new List<MatchDesc>();
	}
}
