// Part of the engine stand-in: AnimationCurve and Gradient, as values kept on components (nothing evaluates them).
namespace UnityEngine
{
	[System.Serializable]
	public sealed class AnimationCurve { }

	[System.Serializable]
	public sealed class Gradient { }
}
