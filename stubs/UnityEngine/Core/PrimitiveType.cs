// Part of the engine stand-in: UnityEngine.PrimitiveType (the kind the project creates).
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Quad = 5
	}
}
