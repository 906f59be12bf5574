// Stand-in for Steamworks.NET: the Steam client's interfaces. Without a Steam client there is no user, no friend
// and no lobby: lookups find nothing, writes fail and requests get no answer.
namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() => CSteamID.Nil;
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() => "";
		public static int GetFriendCount(EFriendFlags iFriendFlags) => 0;
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => CSteamID.Nil;

		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			pFriendGameInfo = default;
			return false;
		}
	}

	public static class SteamMatchmaking
	{
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => default;
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) => default;
		public static void LeaveLobby(CSteamID steamIDLobby) { }
		public static SteamAPICall_t RequestLobbyList() => default;
		public static CSteamID GetLobbyByIndex(int iLobby) => CSteamID.Nil;
		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) => CSteamID.Nil;
		public static int GetLobbyMemberLimit(CSteamID steamIDLobby) => 0;
		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => "";
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => false;
		public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable) => false;
	}
}
