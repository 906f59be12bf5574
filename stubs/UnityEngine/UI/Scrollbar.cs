// Part of the engine stand-in: UnityEngine.UI.Scrollbar; the handle size is held (layout is plain).
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		float m_Size = 0.2f;
		RectTransform m_HandleRect;

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}

		public RectTransform handleRect
		{
			get { return m_HandleRect; }
			set { m_HandleRect = value; }
		}
	}
}
