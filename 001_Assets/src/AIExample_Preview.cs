/*
 * Supplies the objects in previews as its preview, unless showPreview is turned off.
 */
using UnityEngine;

using AdvancedInspector;

[AdvancedInspectorAttribute()]
public class AIExample_Preview : MonoBehaviour, IPreview
{
	#region IPreview implementation
	public Object[] Preview
	{
		get
		{
			// While disabled, this returns null rather than an empty array.
			if (showPreview == false)
				return null;
			return previews;
		}
	}
	#endregion

	[Inspect()]
	public Object[] previews;

	[Inspect()]
	public bool showPreview = true;
}
