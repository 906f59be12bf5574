/*
 * Four shape kinds valued 0 to 3, with Line as the default zero value.
 */
using UnityEngine;

public enum DebugTypeP
{
	Line,
	Sphere,
	Circle,
	CircleShrink,
}
