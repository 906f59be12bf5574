/*
 * Shows an int range and a float range, both starting at 25 to 75 within 0 to 100.
 */
using UnityEngine;
using AdvancedInspector;

// Display range for those value fields
[AdvancedInspectorAttribute()]
public class AIExample_Range : MonoBehaviour
{
	[Inspect()]
	[RangeValue(0, 100)]
	public AdvancedInspector.RangeInt rangeInt = new AdvancedInspector.RangeInt(25, 75);

	[Inspect()]
	[RangeValue(0, 100)]
	public RangeFloat rangeFloat = new RangeFloat(25.0f, 75.0f);
}
