// Part of the engine stand-in: UnityEngine.Networking.Types.NodeID, the id of one machine inside a
// relayed match.
namespace UnityEngine.Networking.Types
{
	public enum NodeID : ushort
	{
		Invalid = 0,
	}
}
