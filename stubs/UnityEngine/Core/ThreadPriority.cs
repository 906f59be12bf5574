// Part of the engine stand-in: UnityEngine.ThreadPriority, the priority of background loading.
namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0
	}
}
