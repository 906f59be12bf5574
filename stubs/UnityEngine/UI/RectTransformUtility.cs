// Part of the engine stand-in: UnityEngine.RectTransformUtility, the screen/rectangle conversions.
// A null camera is a screen-space overlay: screen and world coordinates coincide.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			Vector3 p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}

		// The screen point cast onto the rectangle's plane, in the rectangle's local space.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Ray ray = cam == null
				? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
				: cam.ScreenPointToRay(screenPoint);
			Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
			float distance;
			if (!plane.Raycast(ray, out distance))
				return false;
			Vector3 local = rect.InverseTransformPoint(ray.GetPoint(distance));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
