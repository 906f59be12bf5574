// Part of the engine stand-in: UnityEngine.UI.Scrollbar. Layout is plain: the handle keeps its default size and no
// handle is laid out.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		public float size { get; } = 0.2f;

		public RectTransform handleRect { get; }
	}
}
