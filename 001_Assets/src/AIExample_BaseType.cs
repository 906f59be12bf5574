using UnityEngine;

using AdvancedInspector;

// Base Types classes
[AdvancedInspectorAttribute()]
public class AIExample_BaseType : MonoBehaviour
{
	// Simple fields like string, int, short and float are automatically displayed.
	[Inspect()]
	public short myShort;

	[Inspect()]
	public int myPublicField;

	/// <summary>
	/// The field is private, so SerializeField is what lets Unity save it; MyGetterSetter reads and
	/// writes it.
	/// </summary>
	[SerializeField()]
	[Inspect()]
	private float myPrivateField;


	// Properties are also displayed. Getters and Setters are supported.
	[Inspect()]
	public float MyGetterSetter { get { return myPrivateField; } set { myPrivateField = value; } }

	/// <summary>
	/// It has no setter, so it can only show myPublicField.
	/// </summary>
	[Inspect()]
	public int MyGetter { get { return myPublicField; } }


	// Methods with no parameter can also be displayed.
	[Inspect()]
	private void MyMethod()
	{
		Debug.Log("Pressed My Method.");
	}
}
