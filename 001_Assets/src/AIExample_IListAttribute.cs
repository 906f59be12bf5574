using UnityEngine;

using AdvancedInspector;

// Collection inspection
[AdvancedInspectorAttribute()]
public class AIExample_IListAttribute : MonoBehaviour
{
	// Force an array to have no more than 4 names
	public enum CollectionName
	{
		/// <summary>
		/// Values are slot indexes 0 to 3. Each element of range is shown under the name that has
		/// its index, so a fifth element would have no name.
		/// </summary>
		First = 0,
		Second = 1,
		Third = 2,
		Forth = 3
	}

	// The collection attribute display the array as a 
	// dictionary type of field
	[Inspect()]
	[RangeValue(0.0f, 10.0f)]
	[Collection(typeof(CollectionName))]
	public float[] range;

	// This is the fancier version of the dictionary version, where object are
	// created from the class map.
	[Inspect()]
	[Collection(Display = CollectionDisplay.AsObjects)]
	[CreateDerived()]
	public AIExample_ComponentBase[] baseList;

	// This example allows the user to build a list of paths from an array of string.
	[Inspect()]
	[TextField(TextFieldType.File)]
	public string[] files;

	// This feature prevents scene objects assignments
	[Inspect()]
	[DontAllowSceneObject]
	public GameObject[] noSceneObject;
}
