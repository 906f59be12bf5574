using UnityEngine;
using AdvancedInspector;

// The bindings
// Use to bind events from a component to a play mode only method call.
[AdvancedInspectorAttribute]
public class AIExample_Binding : MonoBehaviour
{
	// Can bind to any non-abstract type
	[Collection("OnReleaseConstructor")]
	[Inspect()]
	public ActionBinding[] onRelease = new ActionBinding[0];

	// Inspect the Action
	[Inspect()]
	public ActionBinding onClick = new ActionBinding(typeof(Material));

	// Creates the bindings added to the collection
	private object OnReleaseConstructor() { return new ActionBinding(typeof(Material)); }

	// Use the event as usual
	private void OnMouseDown() { onClick.Invoke(); }

	// And the bindings here called at runtime
	void OnMouseUp() { for (int i = 0; i < onRelease.Length; ++i) onRelease[i].Invoke(); }
}
