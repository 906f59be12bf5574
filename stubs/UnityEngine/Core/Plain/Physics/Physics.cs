// Part of the engine stand-in: the physics queries (plain: nothing is simulated; a ray hits the nearest enabled box
// collider of its layers in its way, as a level's ground, and the other casts hit nothing).
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public sealed class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = -5;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			float best = maxDistance;
			// The slab test on each axis: the ray enters the box at the latest entry and leaves at the earliest exit. As in
			// the engine, a box that the ray starts in is not hit.
			foreach (BoxCollider c in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				Bounds b = c.bounds;
				float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
				float near = 0f, far = best;
				int face = -1;
				for (int a = 0; a < 3 && near <= far; a++)
				{
					if (Mathf.Abs(dir[a]) < 1e-6f)
					{
						if (o[a] < lo[a] || o[a] > hi[a])
							far = -1f;
						continue;
					}
					float t0 = (lo[a] - o[a]) / dir[a], t1 = (hi[a] - o[a]) / dir[a];
					if (Mathf.Min(t0, t1) > near)
					{
						near = Mathf.Min(t0, t1);
						face = a;
					}
					far = Mathf.Min(far, Mathf.Max(t0, t1));
				}
				if (face >= 0 && near <= far)
				{
					best = near;
					float side = dir[face] > 0f ? -1f : 1f;
					hitInfo = new RaycastHit { point = origin + d * near, distance = near, normal = new Vector3(face == 0 ? side : 0f, face == 1 ? side : 0f, face == 2 ? side : 0f), collider = c };
				}
			}
			return hitInfo.collider != null;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> new RaycastHit[0];
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
			=> new Collider[0];
	}

	// The layers by name: the engine's built-in ones and the project's own, as its layer settings would hold them.
	public struct LayerMask
	{
		static readonly string[] ms_names =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Ground", "GroundScenery", "Scenery", "SceneryYawEnabled", "Cover", "Characters", "CharacterInCover", "Vehicles",
			"DynamicObjects", "Weapons", "Target", "Selectable", "PopOutOfCoverProxy", "Shield", "LOSBlockerOnly", "CameraHelper",
			"Debug", "DMMap", null, null, null, null, null, null,
		};

		int m_Mask;

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static int NameToLayer(string layerName) => System.Array.IndexOf(ms_names, layerName);
	}
}
