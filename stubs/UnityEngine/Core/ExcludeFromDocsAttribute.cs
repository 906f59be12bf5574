// Part of the engine stand-in: UnityEngine.Internal (a file of the project opens this namespace).
using System;

namespace UnityEngine.Internal
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExcludeFromDocsAttribute : Attribute { }
}
