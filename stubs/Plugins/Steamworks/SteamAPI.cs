// Stand-in for Steamworks.NET (the C# binding of the Steam client's API). There is no Steam client here, so
// starting the API fails, as it does on a machine without Steam.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return false;
		}
	}
}
