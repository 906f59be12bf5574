/*
 * Marker: a ColorStyler that includes children skips this object and all its descendants.
 */
using UnityEngine;

public class ColorStylerIgnore : MonoBehaviour {
}
