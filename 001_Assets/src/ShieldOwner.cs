/*
 * Marker component for shield owners; it requires a UID on the same object.
 */
using UnityEngine;

[RequireComponent(typeof(UID))]
public class ShieldOwner : MonoBehaviour 
{

}
