/*
 * Abstract base giving the A, B and C components one shared float.
 */
using UnityEngine;

using AdvancedInspector;

[ExpandableAttribute()]
[AddComponentMenu("")]
public abstract class AIExample_ComponentBase : ComponentMonoBehaviour
{
	[Inspect()]
	public float valueOfBaseClass;
}
