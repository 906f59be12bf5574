/*
 * Concrete derived component with one string field, which ToString returns as its text.
 */
using UnityEngine;

using AdvancedInspector;

[ExpandableAttribute()]
[AddComponentMenu("")]
public class AIExample_ComponentB : AIExample_ComponentBase
{
	public override string ToString() { return valueOfClassB; }

	[Inspect()]
	public string valueOfClassB;
}
