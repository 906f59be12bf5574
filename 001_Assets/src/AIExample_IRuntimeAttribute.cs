using UnityEngine;
using AdvancedInspector;

// Runtime inspection scheme for advanced users
[AdvancedInspectorAttribute()]
public class AIExample_IRuntimeAttribute : MonoBehaviour
{
	// Use a descriptor at runtime
	[Inspect()]
	[Group("Descriptor")]
	[Descriptor("GetDescriptor")]
	public float renamedField;

	// Or use is Read ONly at runtime
	[Inspect()]
	[Group("ReadOnly")]
	[ReadOnly("IsReadOnly")]
	public float readOnlyField;

	// Or a Help box at runtime
	[Inspect()]
	[Group("Help")]
	[Help("GetHelp")]
	public float helpField;


	// Inspect fields at runtime
	[Inspect()] [Group("Inspect")]
	public bool myBool = true;

	// Next to a Filter
	[Inspect("IsVisible")]
	[Group("Inspect")]
	public string myString = "Allo";


	// Fields to edit
	[Inspect()]
	[Group("Descriptor")]
	public string nextFieldName = "Next Field";

	[Inspect()]
	[Group("Descriptor")]
	public string nextFieldTooltip = "This is Tooltip";

	[Inspect()]
	[Group("Descriptor")]
	public Color nextFieldColor = Color.red;


	[Inspect()]
	[Group("ReadOnly")]
	public bool readOnly = true;


	[Inspect()]
	[Group("Help")]
	public HelpType helpType = HelpType.Info;

	[Inspect()]
	[Group("Help")]
	public string helpText = "Some help!";


	// The methods to use with the attribute
	bool IsVisible() { return myBool; }

	/// <summary>
	/// A new descriptor is built on every call from the three fields below, so editing them renames
	/// renamedField at once. The null fills the link slot.
	/// </summary>
	public DescriptorAttribute GetDescriptor() { return new DescriptorAttribute(nextFieldName, nextFieldTooltip, null, nextFieldColor); }

	/// <summary>
	/// ReadOnly("IsReadOnly") names this by string, so renaming it drops the link silently.
	/// </summary>
	public bool IsReadOnly() { return readOnly; }

	/// <summary>
	/// Uses helpType and helpText as they stand on each call.
	/// </summary>
	public HelpAttribute GetHelp() { return new HelpAttribute(helpType, helpText); }
}
