// Part of the engine stand-in: the physics queries (plain: nothing is simulated; a ray hits the enabled box colliders,
// as a level's ground, and character controllers, as the characters' capsules, of its layers in its way, and an
// overlap sphere finds those of its layers that it touches, a sphere cast those that the sphere meets on its way; the
// other casts hit nothing).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		// As in the engine, the transform of the rigid body that the collider is attached to, else the collider's own.
		public Transform transform => collider == null ? null : collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
	}

	public sealed class Collision
	{
		public Vector3 relativeVelocity { get; }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = -5;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			foreach (RaycastHit hit in RaycastAll(origin, direction, maxDistance, layerMask))
				if (hitInfo.collider == null || hit.distance < hitInfo.distance)
					hitInfo = hit;
			return hitInfo.collider != null;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

		// Every enabled box collider and character controller of the layers in the ray's way, in no set order.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			foreach (Collider c in Solids(layerMask))
			{
				Vector3 normal = Vector3.zero;
				float near = c is CharacterController cc ? HitCapsule(cc, origin, d, ref normal) : HitBox(c.bounds, origin, d, ref normal);
				if (near >= 0f && near <= maxDistance)
					hits.Add(new RaycastHit { point = origin + d * near, distance = near, normal = normal, collider = c });
			}
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);

		// The enabled box colliders and character controllers of the layers, the solids that queries find.
		static IEnumerable<Collider> Solids(int layerMask)
		{
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (c is BoxCollider || c is CharacterController))
					yield return c;
		}

		// The point of a capsule's axis (about its centre c, half the length of its side up and down) nearest to p.
		static Vector3 OnAxis(Vector3 c, float half, Vector3 p) => new Vector3(c.x, Mathf.Clamp(p.y, c.y - half, c.y + half), c.z);

		// The slab test on each axis: the ray enters the box at the latest entry and leaves at the earliest exit. As in
		// the engine, a box that the ray starts in is not hit (-1).
		static float HitBox(Bounds b, Vector3 origin, Vector3 d, ref Vector3 normal)
		{
			float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z }, lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
			float near = 0f, far = Mathf.Infinity;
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
			if (face < 0 || near > far)
				return -1f;
			float side = dir[face] > 0f ? -1f : 1f;
			normal = new Vector3(face == 0 ? side : 0f, face == 1 ? side : 0f, face == 2 ? side : 0f);
			return near;
		}

		// A character controller is an upright capsule about its centre: the ray meets its side or one of its end
		// spheres, whichever first; one that the ray starts in is not hit (-1).
		static float HitCapsule(CharacterController cc, Vector3 origin, Vector3 d, ref Vector3 normal, float grow = 0f)
		{
			cc.Capsule(out Vector3 c, out float r, out float half);
			r += grow;
			if ((origin - OnAxis(c, half, origin)).sqrMagnitude <= r * r)
				return -1f;
			float best = -1f;
			float qa = d.x * d.x + d.z * d.z, qb = (origin.x - c.x) * d.x + (origin.z - c.z) * d.z, qc = (origin.x - c.x) * (origin.x - c.x) + (origin.z - c.z) * (origin.z - c.z) - r * r;
			if (qa > 1e-9f && qb * qb - qa * qc >= 0f)
			{
				float t = (-qb - Mathf.Sqrt(qb * qb - qa * qc)) / qa, y = origin.y + d.y * t;
				if (t >= 0f && y >= c.y - half && y <= c.y + half)
					best = t;
			}
			foreach (Vector3 end in new[] { c - Vector3.up * half, c + Vector3.up * half })
			{
				Vector3 oc = origin - end;
				float b = Vector3.Dot(d, oc), q = b * b - oc.sqrMagnitude + r * r, t = q >= 0f ? -b - Mathf.Sqrt(q) : -1f;
				if (t >= 0f && (best < 0f || t < best))
					best = t;
			}
			if (best >= 0f)
				normal = (origin + d * best - OnAxis(c, half, origin + d * best)).normalized;
			return best;
		}

		// A sphere cast is its centre's ray against the solids grown by its radius (a box's edges grown square): it hits
		// the nearest where the sphere first touches.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			foreach (Collider c in Solids(layerMask))
			{
				Vector3 normal = Vector3.zero;
				float near = c is CharacterController cc ? HitCapsule(cc, origin, d, ref normal, radius) : HitBox(new Bounds(c.bounds.center, c.bounds.size + Vector3.one * 2f * radius), origin, d, ref normal);
				if (near >= 0f && near <= maxDistance && (hitInfo.collider == null || near < hitInfo.distance))
					hitInfo = new RaycastHit { point = origin + d * near - normal * radius, distance = near, normal = normal, collider = c };
			}
			return hitInfo.collider != null;
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);

		// Every enabled box collider and character controller of the layers that the sphere touches, in no set order.
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Solids(layerMask))
			{
				float r = 0f;
				Vector3 nearest = c.bounds.ClosestPoint(position);
				if (c is CharacterController cc)
				{
					cc.Capsule(out Vector3 centre, out r, out float half);
					nearest = OnAxis(centre, half, position);
				}
				if ((position - nearest).sqrMagnitude <= (radius + r) * (radius + r))
					found.Add(c);
			}
			return found.ToArray();
		}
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
