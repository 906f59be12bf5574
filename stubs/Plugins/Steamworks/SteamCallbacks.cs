// Stand-in for Steamworks.NET: the callbacks that the Steam client sends, and their data. Without a Steam client
// no callback ever comes.
namespace Steamworks
{
	// A function registered for one kind of callback. No callback comes, so the function is never called.
	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		public static Callback<T> Create(DispatchDelegate func)
		{
			return new Callback<T>();
		}

		public void Unregister()
		{
		}
	}

	public struct LobbyCreated_t
	{
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t
	{
		public ulong m_ulSteamIDLobby;
		public uint m_EChatRoomEnterResponse;
	}

	public struct LobbyMatchList_t
	{
		public uint m_nLobbiesMatching;
	}

	public struct GameLobbyJoinRequested_t
	{
		public CSteamID m_steamIDLobby;
	}

	public struct FriendGameInfo_t
	{
		public CSteamID m_steamIDLobby;
	}
}
