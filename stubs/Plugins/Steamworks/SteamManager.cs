// Stand-in for Steamworks.NET's SteamManager: says whether the Steam API started (it never does here).
using Steamworks;

public static class SteamManager
{
	static bool? ms_Initialized;

	public static bool Initialized
	{
		get
		{
			if (ms_Initialized == null)
				ms_Initialized = SteamAPI.Init();
			return ms_Initialized.Value;
		}
	}
}
