// Stand-in for A* Pathfinding Project: one node of a graph, with its position and its one-way links.
namespace Pathfinding
{
	public class Node
	{
		public Int3 position;
		public bool walkable;
		public Node[] connections;
		// The cost of each link, in the same order as connections.
		public int[] connectionCosts;
	}
}
