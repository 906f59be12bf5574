// Stand-in for MegaWires: a component that holds its object at a point along a wire (alpha 0..1 from start to
// end, plus an offset), and the rider hung on it with it.
using UnityEngine;

public class MegaWireAttach : MonoBehaviour
{
	public MegaWire wire;
	public float alpha;
	public Vector3 offset;
	// The rider that the game hangs on the wire.
	public MonoBehaviour m_Player;

	void LateUpdate()
	{
		transform.position = wire.PointAt(alpha) + offset;
		if (m_Player != null)
			m_Player.transform.position = transform.position;
	}
}
