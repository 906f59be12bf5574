// Stand-in for A* Pathfinding Project: a path search and, once done, its result.
namespace Pathfinding
{
	public class Path
	{
	}
}
