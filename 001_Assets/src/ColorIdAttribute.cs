/*
 * Empty marker attribute that tags a field as holding a color id.
 */
using UnityEngine;

public class ColorIdAttribute : PropertyAttribute {

}
