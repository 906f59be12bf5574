// Stand-in for NAT Traversal: the helper that keeps the connection to the facilitator. The facilitator is never
// reached here, so the id it hands out stays 0.
namespace NATTraversal
{
	public class NATHelper
	{
		public ulong guid;
	}
}
