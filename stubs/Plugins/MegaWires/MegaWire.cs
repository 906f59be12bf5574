// Stand-in for MegaWires: a wire hung between poles, the first and the last its two ends. Its shape (the sag of the
// strands) is not computed here: the wire runs straight from end to end.
using System.Collections.Generic;
using UnityEngine;

public class MegaWire : MonoBehaviour
{
	public List<Transform> poles = new List<Transform>();

	// The point at alpha (0 at the first end, 1 at the last) along the wire.
	internal Vector3 PointAt(float alpha) => Vector3.Lerp(poles[0].position, poles[poles.Count - 1].position, alpha);
}
