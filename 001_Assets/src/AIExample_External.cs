/*
 * Holds references to a camera and two other example components.
 */
using UnityEngine;
using AdvancedInspector;

// External inspection
[AdvancedInspectorAttribute()]
public class AIExample_External : MonoBehaviour
{
	[Inspect()]
	[Expandable(true)]
	public Camera myCamera;

	/// <summary>
	/// Unlike the other two references, this one has no Expandable attribute.
	/// </summary>
	[Inspect()]
	public AIExample_Attributes myAttributes;

	[Inspect()]
	[Expandable()]
	public AIExample_Tabs tabs;
}
