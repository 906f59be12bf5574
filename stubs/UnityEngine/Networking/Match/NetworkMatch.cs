// Part of the engine stand-in: UnityEngine.Networking.Match.NetworkMatch, the client of the engine's
// matchmaking service. There is no service here: a list finds no match, and creating, joining,
// destroying or dropping answers failure, a frame later as a web answer would come.
using System;
using System.Collections;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
	public class NetworkMatch : MonoBehaviour
	{
		public delegate void ResponseDelegate<T>(T response);

		// There is no match-making service here: its address points at this machine.
		public Uri baseUri { get; set; } = new Uri("https://localhost");

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
		{
			return Answer(callback, new ListMatchResponse { success = true });
		}

		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
		{
			return Answer(callback, new CreateMatchResponse { success = false, extendedInfo = "No matchmaking service", networkId = NetworkID.Invalid });
		}

		public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
		{
			return Answer(callback, new JoinMatchResponse { success = false, extendedInfo = "No matchmaking service", networkId = NetworkID.Invalid });
		}

		public Coroutine DestroyMatch(NetworkID netId, ResponseDelegate<BasicResponse> callback)
		{
			return Answer(callback, new BasicResponse { success = false, extendedInfo = "No matchmaking service" });
		}

		public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, ResponseDelegate<BasicResponse> callback)
		{
			return Answer(callback, new BasicResponse { success = false, extendedInfo = "No matchmaking service" });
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
