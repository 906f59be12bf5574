/*
 * Repeats the running example's header, footer and help boxes, then puts each of its three fields
 * under a different MyTabs value.
 */
using UnityEngine;

using AdvancedInspector;

// Advanced Inspector Tabs
[AdvancedInspectorAttribute(false)]
[Help(HelpType.Info, "This is a class wide header help.", Position = HelpPosition.Before)]
[Help(HelpType.Info, "This is a class wide footer help.", Position = HelpPosition.After)]
public class AIExample_Tabs : MonoBehaviour, IInspectorRunning
{
	#region IInspectorRunning implementation
	/// <summary>
	/// GUILayout.Label only works inside an IMGUI drawing pass, so this is meant to be called from
	/// inspector drawing.
	/// </summary>
	public void OnHeaderGUI()
	{
		// Do-whatever you want
		GUILayout.Label("This is a header.");
	}

	public void OnFooterGUI()
	{
		GUILayout.Label("This is a footer.");
	}
	#endregion

	/// <summary>
	/// Each field names one MyTabs value, so the three fields are split across three tabs.
	/// </summary>
	[Inspect()]
	[Tab(MyTabs.TabA)]
	public Bounds itemOfTabA;

	[Inspect()]
	[Tab(MyTabs.TabB)]
	public Material itemOfTabB;

	[Inspect()]
	[Tab(MyTabs.TabC)]
	public string itemOfTabC;
}
