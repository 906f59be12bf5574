/*
 * Concrete derived component adding one float; it does not override ToString.
 */
using UnityEngine;

using AdvancedInspector;

[ExpandableAttribute()]
[AddComponentMenu("")]
public class AIExample_ComponentC : AIExample_ComponentBase
{
	[Inspect()]
	public float valueOfClassC;
}
