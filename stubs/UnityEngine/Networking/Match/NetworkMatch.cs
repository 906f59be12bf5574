// Part of the engine stand-in: UnityEngine.Networking.Match.NetworkMatch, the client of the engine's
// matchmaking service. There is no service here: it keeps the matches that this process creates, so a create
// answers with a new network id, a list finds them by their name filter and a destroy drops one; joining
// another machine's match or dropping a connection answers failure, as there is no transport. Each answer comes
// a frame later, as a web answer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
	public class NetworkMatch : MonoBehaviour
	{
		public delegate void ResponseDelegate<T>(T response);

		// The matches that this process created and has not destroyed, and the last network id given.
		static readonly List<MatchDesc> ms_Matches = new List<MatchDesc>();
		static ulong ms_LastNetworkId;

		// There is no match-making service here: its address points at this machine.
		public Uri baseUri { get; set; } = new Uri("https://localhost");

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
		{
			List<MatchDesc> found = ms_Matches.Where(m => m.name.IndexOf(matchNameFilter, StringComparison.OrdinalIgnoreCase) >= 0).Skip(startPageNumber * resultPageSize).Take(resultPageSize).ToList();
			return Answer(callback, new ListMatchResponse { success = true, matches = found });
		}

		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
		{
			MatchDesc match = new MatchDesc { networkId = (NetworkID)(++ms_LastNetworkId), name = matchName, maxSize = (int)matchSize, currentSize = 1 };
			ms_Matches.Add(match);
			return Answer(callback, new CreateMatchResponse { success = true, address = baseUri.Host, port = baseUri.Port, networkId = match.networkId, accessTokenString = string.Empty });
		}

		public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
		{
			return Answer(callback, new JoinMatchResponse { success = false, extendedInfo = "No transport to the match's host", networkId = NetworkID.Invalid });
		}

		public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicResponse> callback)
		{
			bool found = ms_Matches.RemoveAll(m => m.networkId == netId) > 0;
			return Answer(callback, new BasicResponse { success = found, extendedInfo = found ? null : "No such match" });
		}

		public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, ResponseDelegate<BasicResponse> callback)
		{
			return Answer(callback, new BasicResponse { success = false, extendedInfo = "No transport to the match's host" });
		}

		private Coroutine Answer<T>(ResponseDelegate<T> callback, T response)
		{
			return StartCoroutine(AnswerRoutine(callback, response));
		}

		private static IEnumerator AnswerRoutine<T>(ResponseDelegate<T> callback, T response)
		{
			yield return null;
			if (callback != null)
			{
				callback(response);
			}
		}
	}
}
