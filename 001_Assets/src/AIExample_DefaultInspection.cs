using UnityEngine;
using System;
using AdvancedInspector;

// The various possible default inspections
[AdvancedInspectorAttribute(InspectDefaultItems = true)]
public class AIExample_DefaultInspection : MonoBehaviour
{
	// A public field will be inspected
	public float myFloat;

	// A serialized field will also be inspected
	[SerializeField] private int myInt;

	// A hidden field will not be inspected However.
	[HideInInspector] public float myOtherFloat;

	// A non-serialized field needs the Inspect attribute
	[NonSerialized, Inspect()] public int myOtherInt;

	// Set the getter and setter to have the method inspected.
	[Inspect()]
	public float PropertyToMyFloat { set { myOtherFloat = value; } get { return myOtherFloat; } }

	/// <summary>
	/// This reads myInt so the compiler does not warn that the private serialized field is never
	/// used.
	/// </summary>
	public int RemoveWarning() { return myInt; }
}
