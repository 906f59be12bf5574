// Part of the engine stand-in: UnityEngine.Assertions (three files open this namespace; they call nothing in it).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
