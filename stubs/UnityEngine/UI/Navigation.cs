// Part of the engine stand-in: UnityEngine.UI.Navigation, how keyboard navigation leaves a Selectable.
namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode
		{
			Explicit = 4
		}

		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnRight { get; set; }
	}
}
