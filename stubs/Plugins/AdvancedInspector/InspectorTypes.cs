// Stand-in for Advanced Inspector (an editor add-on): the types that scripts derive from, implement or hold.
using System;
using UnityEngine;

namespace AdvancedInspector
{
	// A component that the inspector creates and shows inside the field that holds it.
	public abstract class ComponentMonoBehaviour : MonoBehaviour { }

	// Gives the inspector the objects to show in its preview pane (null: no preview).
	public interface IPreview
	{
		UnityEngine.Object[] Preview { get; }
	}

	// Lets a script draw above and below its members in the inspector.
	public interface IInspectorRunning
	{
		void OnHeaderGUI();
		void OnFooterGUI();
	}

	// A call that the inspector binds to a method of some object. Bindings are made in the editor, which is not
	// here, so no binding exists and Invoke calls nothing.
	[Serializable]
	public class ActionBinding
	{
		public ActionBinding(params Type[] parameterTypes) { }

		public void Invoke() { }
	}

	// A min..max pair of whole numbers.
	[Serializable]
	public struct RangeInt
	{
		public int min;
		public int max;

		public RangeInt(int min, int max)
		{
			this.min = min;
			this.max = max;
		}
	}

	// A min..max pair of decimals.
	[Serializable]
	public struct RangeFloat
	{
		public float min;
		public float max;

		public RangeFloat(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
