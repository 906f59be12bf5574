// Stand-in for Steamworks.NET: the ids and handles that the Steam API passes around.
namespace Steamworks
{
	public struct CSteamID
	{
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID)
		{
			m_SteamID = ulSteamID;
		}

		public override bool Equals(object other) => other is CSteamID id && id.m_SteamID == m_SteamID;
		public override int GetHashCode() => m_SteamID.GetHashCode();
		public override string ToString() => m_SteamID.ToString();
		public static bool operator ==(CSteamID x, CSteamID y) => x.m_SteamID == y.m_SteamID;
		public static bool operator !=(CSteamID x, CSteamID y) => !(x == y);
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	// The handle of an asynchronous call; the default one stands for "no call made".
	public struct SteamAPICall_t
	{
	}

	public enum EResult { k_EResultOK = 1 }
	public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1 }
	public enum ELobbyType { k_ELobbyTypePublic = 2 }
	public enum EFriendFlags { k_EFriendFlagAll = 0xFFFF }
}
