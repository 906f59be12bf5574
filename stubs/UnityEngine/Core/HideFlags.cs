// Part of the engine stand-in: UnityEngine.HideFlags (editor flags; nothing reads them here).
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		NotEditable = 8,
		HideAndDontSave = 61
	}
}
