// Part of the engine stand-in: UnityEngine.UI.Image, a sprite drawn in the UI; the sprite and fill are held.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		Sprite m_Sprite;
		float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
