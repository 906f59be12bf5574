/*
 * Component marked for the custom inspector; it declares no members.
 */
using UnityEngine;

using AdvancedInspector;

[AdvancedInspectorAttribute()]
public class AIExample_Dictionary : MonoBehaviour
{
}
