// Stand-in for SE Natural Bloom & Dirty Lens: the camera effect that adds bloom and lens dirt. Nothing is drawn here.
using UnityEngine;

public class SENaturalBloomAndDirtyLens : MonoBehaviour
{
}
