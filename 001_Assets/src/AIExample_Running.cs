/*
 * Draws one text label as a header and one as a footer through the IInspectorRunning callbacks,
 * next to two class-wide help boxes.
 */
using UnityEngine;

using AdvancedInspector;

// Header and footer drawn by the component
[AdvancedInspectorAttribute(false)]
[Help(HelpType.Info, "This is a class wide header help.", Position = HelpPosition.Before)]
[Help(HelpType.Info, "This is a class wide footer help.", Position = HelpPosition.After)]
public class AIExample_Running : MonoBehaviour, IInspectorRunning
{
	#region IInspectorRunning implementation
	public void OnHeaderGUI()
	{
		// Do-whatever you want
		GUILayout.Label("This is a header.");
	}

	/// <summary>
	/// Uses GUILayout, so it only works when called during IMGUI drawing.
	/// </summary>
	public void OnFooterGUI()
	{
		GUILayout.Label("This is a footer.");
	}
	#endregion

	[Inspect()]
	public float value;
}
