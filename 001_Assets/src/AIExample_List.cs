using UnityEngine;
using System;
using System.Collections.Generic;

using AdvancedInspector;

// Lists and arrays
[AdvancedInspectorAttribute()]
public class AIExample_List : MonoBehaviour
{
	// Lists are inspected.
	[Inspect()]
	public List<float> myList;

	// Inspect this array
	[Inspect()]
	public float[] myArray;

	// Give an array a fixed size
	[Inspect()]
	[Collection(DefaultDisplayed + 200)]
	public string[] largeArray;


	/// <summary>
	/// largeArray is fixed at 10 + 200 = 210 elements.
	/// </summary>
	private const int DefaultDisplayed = 10;

	// Nested list
	[Inspect()]
	public NestedList[] nestedList;

	[Serializable()]
	[Expandable()]
	public class NestedList
	{
		[Inspect()]
		public float value;

		/// <summary>
		/// Supplies the label text for each element in nestedList.
		/// </summary>
		public override string ToString()
		{
			return value.ToString();
		}
	}
}
