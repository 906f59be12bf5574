// Part of the engine stand-in: UnityEngine.Rect.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A rectangle by lower corner, width and height; read-only here, unlike the engine's Rect,
	/// whose properties also have setters.
	/// </summary>
	[Serializable]
	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

		public float x => m_XMin;
		public float y => m_YMin;
		public float width => m_Width;
		public float height => m_Height;
		public Vector2 size => new Vector2(m_Width, m_Height);
		public Vector2 min => new Vector2(m_XMin, m_YMin);
		public float xMin => m_XMin;
		public float yMin => m_YMin;
		public float xMax => m_Width + m_XMin;
		public float yMax => m_Height + m_YMin;

		public static Vector2 PointToNormalized(Rect rectangle, Vector2 point)
		{
			return new Vector2(Mathf.InverseLerp(rectangle.x, rectangle.xMax, point.x), Mathf.InverseLerp(rectangle.y, rectangle.yMax, point.y));
		}

		public override bool Equals(object other) => other is Rect r && m_XMin.Equals(r.m_XMin) && m_YMin.Equals(r.m_YMin) && m_Width.Equals(r.m_Width) && m_Height.Equals(r.m_Height);
		public override int GetHashCode() => m_XMin.GetHashCode() ^ (m_Width.GetHashCode() << 2) ^ (m_YMin.GetHashCode() >> 2) ^ (m_Height.GetHashCode() >> 1);
		public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_XMin, m_YMin, m_Width, m_Height);
	}
}
