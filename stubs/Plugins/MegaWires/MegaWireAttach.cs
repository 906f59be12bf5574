// Stand-in for MegaWires: a component that holds its object at a point along a wire (alpha 0..1 from start to
// end, plus an offset). The wire has no shape here, so the object is not moved.
using UnityEngine;

public class MegaWireAttach : MonoBehaviour
{
	public MegaWire wire;
	public float alpha;
	public Vector3 offset;
	// The rider that the game hangs on the wire.
	public MonoBehaviour m_Player;
}
