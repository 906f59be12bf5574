// Part of the engine stand-in: UnityEngine.UI.RawImage, a texture drawn in the UI; texture and uvRect are held.
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		Texture m_Texture;
		Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}

		public override Texture mainTexture
		{
			get { return m_Texture; }
		}

		public Rect uvRect
		{
			get { return m_UVRect; }
			set { m_UVRect = value; }
		}
	}
}
