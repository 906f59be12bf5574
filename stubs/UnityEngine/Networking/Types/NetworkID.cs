// Part of the engine stand-in: UnityEngine.Networking.Types.NetworkID, the id of a match on the
// engine's matchmaking service.
namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong
	{
		Invalid = ulong.MaxValue,
	}
}
