// Stand-in for SECTR Audio: a zone that plays its ambient sounds while the listener is inside and it is enabled.
using UnityEngine;

public class SECTR_AudioEnvironmentZone : MonoBehaviour
{
}
