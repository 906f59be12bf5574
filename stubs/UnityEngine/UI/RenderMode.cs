// Part of the engine stand-in: UnityEngine.RenderMode, how a Canvas is drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceCamera = 1
	}
}
