using UnityEngine;

using AdvancedInspector;

// Advanced Inspector Sorting
[AdvancedInspectorAttribute()]
public class AIExample_Sorting : MonoBehaviour
{
	[Inspect(1)]
	public float MyFloat { get { return myFloat; } set { myFloat = value; } }

	[Inspect(2)]
	public void Method()
	{
	}

	// No sorting defaults sorting priority at 0
	[Inspect()]
	public void OtherMethod()
	{
	}

	/// <summary>
	/// Priority -1 sits below OtherMethod's default of 0 and below the 1 and 2 used above.
	/// </summary>
	[Inspect(-1)]
	public int myInterger;

	float myFloat;
}
