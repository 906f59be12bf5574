// Part of the engine stand-in: UnityEngine.CanvasRenderer, the drawing part of a UI element (plain).
namespace UnityEngine
{
	public sealed class CanvasRenderer : Component
	{
	}
}
