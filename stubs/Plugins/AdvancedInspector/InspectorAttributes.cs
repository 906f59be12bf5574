// Stand-in for Advanced Inspector (an editor add-on): the attributes that mark how the editor's inspector shows a
// member. That inspector is not here, so the attributes only mark; nothing reads their arguments.
using System;

namespace AdvancedInspector
{
	/// <summary>
	/// Declares the inspector's display-choice enums and its marker attributes, whose constructors
	/// discard every argument, so only the auto-properties set in an attribute usage keep a value,
	/// and nothing in this stub reads even those.
	/// </summary>
	public enum HelpType { Info, Error }
	public enum HelpPosition { Before, After }
	public enum RestrictDisplay { DropDown, ToolBox, Buttons }
	public enum CollectionDisplay { List, AsObjects }
	public enum TextFieldType { Area, Password, Tag, File, Folder }
	public enum EnumDisplay { DropDown, Checkbox, Buttons }

	public class AdvancedInspectorAttribute : Attribute
	{
		public AdvancedInspectorAttribute() { }
		public AdvancedInspectorAttribute(bool showScript) { }
		public bool InspectDefaultItems { get; set; }
	}

	public class InspectAttribute : Attribute
	{
		public InspectAttribute() { }
		public InspectAttribute(int priority) { }
		public InspectAttribute(string methodName) { }
	}

	public class ExpandableAttribute : Attribute
	{
		public ExpandableAttribute() { }
		public ExpandableAttribute(bool expanded) { }
	}

	public class GroupAttribute : Attribute
	{
		public GroupAttribute(string name) { }
		public GroupAttribute(string name, float r, float g, float b) { }
		public bool Expandable { get; set; }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class HelpAttribute : Attribute
	{
		public HelpAttribute(string methodName) { }
		public HelpAttribute(HelpType type, string message) { }
		public HelpPosition Position { get; set; }
	}

	public class DescriptorAttribute : Attribute
	{
		public DescriptorAttribute(string methodName) { }
		public DescriptorAttribute(string name, string description, string url, float r, float g, float b) { }
		public DescriptorAttribute(string name, string description, string url, UnityEngine.Color color) { }
	}

	public class CollectionAttribute : Attribute
	{
		public CollectionAttribute() { }
		public CollectionAttribute(int size) { }
		public CollectionAttribute(int size, bool sortable) { }
		public CollectionAttribute(Type enumType) { }
		public CollectionAttribute(string constructorMethod) { }
		public CollectionDisplay Display { get; set; }
	}

	public class RestrictAttribute : Attribute
	{
		public RestrictAttribute(string methodName, RestrictDisplay display) { }
	}

	public class EnumAttribute : Attribute
	{
		public EnumAttribute(bool masked) { }
		public EnumAttribute(bool masked, EnumDisplay display) { }
	}

	public class TextFieldAttribute : Attribute
	{
		public TextFieldAttribute(TextFieldType type) { }
	}

	public class ReadOnlyAttribute : Attribute
	{
		public ReadOnlyAttribute() { }
		public ReadOnlyAttribute(string methodName) { }
	}

	public class RangeValueAttribute : Attribute
	{
		public RangeValueAttribute(float min, float max) { }
	}

	public class AngleAttribute : Attribute
	{
		public AngleAttribute(float snap) { }
	}

	public class BackgroundAttribute : Attribute
	{
		public BackgroundAttribute(float r, float g, float b) { }
	}

	public class StyleAttribute : Attribute
	{
		public StyleAttribute(string style) { }
		public StyleAttribute(string style, bool label) { }
	}

	public class ToolbarAttribute : Attribute
	{
		public ToolbarAttribute(string name) { }
		public ToolbarAttribute(string name, string style) { }
		public bool Flexible { get; set; }
		public string Style { get; set; }
	}

	// The tab is a value of any enum of the caller's.
	public class TabAttribute : Attribute
	{
		public TabAttribute(object tab) { }
	}

	public class SpaceAttribute : Attribute
	{
		public int Before { get; set; }
		public int After { get; set; }
	}

	public class CreateDerivedAttribute : Attribute { }
	public class DisplayAsParentAttribute : Attribute { }
	public class BypassAttribute : Attribute { }
	public class DontAllowSceneObjectAttribute : Attribute { }
}
