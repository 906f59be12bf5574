// Part of the engine stand-in: Sprite, a part of a texture to draw (plain).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
	}
}
