// Stand-in for A* Pathfinding Project: a graph of nodes for the path search. A graph type fills its nodes in Scan.
namespace Pathfinding
{
	public abstract class NavGraph
	{
		public Node[] nodes;

		public abstract void Scan();

		public Node[] CreateNodes(int number)
		{
			Node[] created = new Node[number];
			for (int i = 0; i < number; i++)
				created[i] = new Node();
			return created;
		}
	}
}
