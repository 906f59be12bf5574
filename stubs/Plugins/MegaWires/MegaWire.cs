// Stand-in for MegaWires: a wire hung between poles. Its shape is not computed here.
using UnityEngine;

public class MegaWire : MonoBehaviour
{
}
