using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using AdvancedInspector;

// Inspector that is built for the user.
[AdvancedInspectorAttribute()]
[ExpandableAttribute()]
public class AIExample_Attributes : MonoBehaviour
{
	// Create an angle wheel to modify the float per 5 degrees
	[Inspect()]
	[Angle(5.0f)]
	public float myAngleWheel;

	// Add a background color to the field
	[Inspect()]
	[CreateDerived()]
	[Background(0.0f, 0.8f, 1.0f)]
	public AIExample_ComponentBase instance;

	// Add descriptors to a field
	[Inspect()]
	[Descriptor("Renamed Field", "Tooltip", "http://google.com", 0.5f, 0.5f, 1.0f)]
	public float fieldWithInformation;

	/// <summary>
	/// Shares the name "Group" with GroupedMethod below, which sets that group's color and turns
	/// off expanding.
	/// </summary>
	[Inspect()]
	[Group("Group")]
	public float groupedField;


	// This field has an help box before
	[Inspect()]
	[Help(HelpType.Error, "This is an help box before the field", Position = HelpPosition.Before)]
	public float helpBefore;

	// This field has an help box after
	[Inspect()]
	[Help(HelpType.Error, "This is an help box after the field")]
	public float helpAfter;

	// This field has more then one help
	[Inspect()]
	[Help(HelpType.Error, "A field can have...")]
	[Help(HelpType.Info, "... more than one help box")]
	public float multiHelp;


/// <summary>
/// Each value is a single bit so that masked fields can hold several at once; for example A and C
/// together store 5. New values must stay distinct powers of two.
/// </summary>
public enum MyMaskedEnum
{
	A = 1,
	B = 2,
	C = 4,
	D = 8,
	E = 16,
	F = 32,
	G = 64,
	I = 128
}

	// The field can be displayed through a dropdown field
	[Inspect()]
	[Enum(true)]
	public MyMaskedEnum enumDowndown;

	// Displayed through a checkbox wheel
	[Inspect()]
	[Enum(true, EnumDisplay.Checkbox)]
	public MyMaskedEnum enumCheckbox;

	// Or multi-buttons
	[Inspect()]
	[Enum(true, EnumDisplay.Buttons)]
	public MyMaskedEnum enumButton;


	// Show a range for a value
	[Inspect()]
	[RangeValue(0.0f, 10.0f)]
	public float range;

	// Create a field as Read Only
	[Inspect()]
	[ReadOnly()]
	public float readOnly;


	// Restrict limits the values to those returned by a method

	// Display the restricted field as a dropdown field
	[Inspect()]
	[Restrict("Restrict", RestrictDisplay.DropDown)]
	public int restrictedDropdown;

	// Display it as a toolbox (AdvancedInspector only)
	[Inspect()]
	[Restrict("Restrict", RestrictDisplay.ToolBox)]
	public int restrictedToolbox;

	// Display that as multi buttons
	[Inspect()]
	[Restrict("Restrict", RestrictDisplay.Buttons)]
	public int restrictedButton;


	// Collections can be handled like dictionaries or a simple list.
	// The most impoertant feature is its ability to be fixed.

	// Make the count Fixed only
	[Inspect()]
	[Collection(FixedSizeDisplayed, false)]
	public Color[] fixedCollection;


	/// <summary>
	/// Attribute arguments must be compile-time constants, so this is a const; fixedCollection is
	/// held at 4 entries.
	/// </summary>
	private const int FixedSizeDisplayed = 4;


	/// <summary>
	/// The length comes from the initializer, which makes 10 slots from FixedSizeToConstructor, not
	/// from the attribute.
	/// </summary>
	[Inspect()]
	[Collection(0)]
	public Gradient[] fixedCodeCollection = new Gradient[FixedSizeToConstructor];


	// Add space before or after the field
	[Inspect()]
	[AdvancedInspector.Space(Before = beforeSpacing)]
	public float beforeSpace;

	[Inspect()]
	[AdvancedInspector.Space(After = afterSpacing)]
	public float afterSpace;

	/// <summary>
	/// Constants may be declared after the attributes that use them, because they are resolved at
	/// compile time.
	/// </summary>
	private const int FixedSizeToConstructor = 10;
	private const int afterSpacing = 20;
	private const int beforeSpacing = 20;


	// Apply a custom GUIStyle to the field
	[Inspect()]
	[Style("ToolbarSeachTextField")]
	public float styledFloat;


	// Field can be changed to different displays

	// Normal text field
	[Inspect()]
	public string normalText;

	// Text area field
	[Inspect()]
	[TextField(TextFieldType.Area)]
	public string areaText;

	// Password field
	[Inspect()]
	[TextField(TextFieldType.Password)]
	public string passwordText;

	// Tag field
	[Inspect()]
	[TextField(TextFieldType.Tag)]
	public string tagText;

	// Display File field
	[Inspect()]
	[TextField(TextFieldType.File)]
	public string fileText;

	// Display Folder field
	[Inspect()]
	[TextField(TextFieldType.Folder)]
	public string folderText;


	// This field cannot be inspected because GUIStyle are Bypassed.
	[Inspect()]
	[Bypass()]
	public GUIStyle style = new GUIStyle();


	// Nested types uses the attribute to determine the class of the next object.
	// To create nested type, use the Display As Parent attribute.
	[Inspect()]
	[DisplayAsParent()]
	public Nested nested = new Nested();

	/// <summary>
	/// Without Serializable, Unity would not save nestedValue or anything below it.
	/// </summary>
	[Serializable()]
	[Expandable()]
	public class Nested
	{
		[Inspect()]
		public float nestedValue;

		// It is also possible to go through multiple level
		[Inspect()]
		[DisplayAsParent()]
		public SubNested subNested = new SubNested();

		/// <summary>
		/// This also needs Serializable, or subNestedValue is lost on save.
		/// </summary>
		[Serializable()]
		public class SubNested
		{
			[Inspect()]
			public float subNestedValue;
		}
	}


	// This feature can be applied to any object for them to become expandable component

	// Expandable objects need a single field to be valid.
	[Inspect()]
	public NotExpandable notExpandable = new NotExpandable();

	// By default, all fields are filtered to display valid fields.
	// Add the Expandable Attribute or the Inspect for it to appear in the inspector
	// Expandable members get a Pencil object to see the inspector.
	[Inspect()]
	public Expandable expandable = new Expandable();

	// Force the expansion of the object event if the Pencil Object is not clicked.
	[Inspect()]
	[Expandable()]
	public NotExpandable forcingExpansion = new NotExpandable();

	[Inspect()]
	public AnimationCurve curve1 = new AnimationCurve();


	// Expandable Nested objects need the Expandable Attribute
	[Serializable()]
	public class NotExpandable
	{
		[Inspect()]
		public float myFloat;
	}

	/// <summary>
	/// Unlike NotExpandable, this class carries Expandable itself, so fields of this type need no
	/// extra attribute.
	/// </summary>
	[Serializable()]
	[Expandable()]
	public class Expandable
	{
		[Inspect()]
		public float myFloat;
	}

	#region Group

	// The group attribute allow groups to be created.
	// (click on the word Group to toggle the visibility of the content)
	[Inspect()]
	[Group("Group", 1.0f, 0.8f, 0.8f, Expandable = false)]
	public void GroupedMethod()
	{
	}

	/// <summary>
	/// The Restrict attributes name this method by string, so renaming it breaks them without a
	/// compile error. The three restricted int fields only offer 0, 2, 4 and 10.
	/// </summary>
	private IList Restrict()
	{
		// The entries are boxed ints, to match the int fields they restrict.
		List<object> list = new List<object>();

		list.Add(0);
		list.Add(2);
		list.Add(4);
		list.Add(10);

		return list;
	}
	#endregion

	#region Toolbar

	// The toolbar class assemble the field into a one line area
	// It does not work inside the group attribute
	[Toolbar("Toolbar", "Toolbar")]
	[Style("ToolbarButton", false)]
	[Inspect()]
	public void ToolbarButton()
	{
	}

	/// <summary>
	/// It uses the same toolbar name as ToolbarButton, so both buttons share one line.
	/// </summary>
	[Inspect()]
	[Toolbar("Toolbar", Flexible = true, Style = "Toolbar")]
	[Style("ToolbarButton", false)]
	public void AnotherButton()
	{
	}

	#endregion
}
