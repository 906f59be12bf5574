// Part of the engine stand-in: UnityEngine.Networking.Types.NetworkAccessToken, the token the
// matchmaking service hands out for a match, as its string form.
namespace UnityEngine.Networking.Types
{
	public class NetworkAccessToken
	{
		private readonly string m_Token;

		public NetworkAccessToken(string strArray)
		{
			m_Token = strArray;
		}

	}
}
