using UnityEngine;
/// IDeferNavItem is for AgentActions that may get decide to dump their path, because a new path was better
public interface IDeferNavItem
{
	/// <param name="_navAgent"> the navagent </param>
	/// @returns if true, there were more items to pop.
	bool NextItem(NavMeshAgent _navAgent);

	/// scores the current NavMeshPath in the system
	///  1. if false the nav path is no good. However, the nav path still may not be null. Please cancel or replace the nav path
	///  2. if true the nav path is good
	///  @returns see the 1) and 2) above
	bool ScoreItem(NavMeshAgent _navAgent);
}
