// Part of the engine stand-in: UnityEngine.EventSystems.PointerEventData, a pointer (mouse) event.
// Nothing reads the mouse here: whoever simulates a press fills the fields.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 scrollDelta { get; set; }
		public Camera enterEventCamera { get; set; }
		public Camera pressEventCamera { get; set; }
	}
}
