// Part of the engine stand-in: the immediate-mode GUI and the old GUI text (plain: nothing is drawn, no button is
// clicked).
namespace UnityEngine
{
	// The type of a field that the code keeps; no style is named.
	public enum FontStyle { }

	public static class GUI
	{
		public static bool Button(Rect position, string text) => false;
	}

	public static class GUILayout
	{
		public static void Label(string text) { }
	}

	public class GUIStyle { }

	public sealed class GUIText : Behaviour
	{
		Material m_material;

		public string text { get; set; }
		public int fontSize { get; set; }
		public Material material => m_material ?? (m_material = new Material((Shader)null));
	}
}
