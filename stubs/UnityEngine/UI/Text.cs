// Part of the engine stand-in: UnityEngine.UI.Text, a text label; the text and size are held, not drawn.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		string m_Text = "";
		int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}
	}
}
