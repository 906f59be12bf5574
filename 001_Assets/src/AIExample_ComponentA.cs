/*
 * Concrete derived component whose ToString returns its string, and which can hold another
 * base-typed component in nested.
 */
using UnityEngine;

using AdvancedInspector;

[AddComponentMenu("")]
[ExpandableAttribute(true)]
public class AIExample_ComponentA : AIExample_ComponentBase
{
	public override string ToString() { return valueOfClassA; }

	[Inspect()]
	public string valueOfClassA;

	[CreateDerived()]
	[Inspect()]
	public AIExample_ComponentBase nested;
}
