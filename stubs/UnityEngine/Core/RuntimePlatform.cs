// Part of the engine stand-in: UnityEngine.RuntimePlatform (the desktop players).
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13
	}
}
