/// <summary>
/// AStar heuristics (also known as cost functions)
/// </summary>
public enum Heuristic
{
	/// <summary>
	/// DiagonalManhattan allows diagonal moves. With None there is no heuristic, so the search runs
	/// like Dijkstra's algorithm.
	/// </summary>
	Manhattan,
	DiagonalManhattan,
	Euclidean,
	None
};
