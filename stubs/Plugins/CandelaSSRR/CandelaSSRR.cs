// Stand-in for Candela SSRR: the camera effect that draws screen-space reflections. Nothing is drawn here.
using UnityEngine;

public class CandelaSSRR : MonoBehaviour
{
	// Whether reflections are worked out in high dynamic range.
	public bool HDRreflections;
}
