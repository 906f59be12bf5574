/// <summary>
/// Three-way setting: expand, collapse, or state no preference (DontCare).
/// </summary>
public enum ExpandBehaviour
{
	DontCare,
	Expand,
	Collapse
}
