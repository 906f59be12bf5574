// Part of the engine stand-in: colliders, rigid bodies, joints, cloth and the character controller (plain: nothing is
// simulated; the settings are kept, and a character controller moves by exactly what it is asked).
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		// The rigid body on the collider's object or above it, which the collider moves with.
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public sealed class MeshCollider : Collider { }

	public sealed class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public Vector3 velocity { get; private set; }

		// The upright capsule in the world: its centre, radius and half the length of its straight part.
		internal void Capsule(out Vector3 centre, out float r, out float half)
		{
			Vector3 s = transform.lossyScale;
			centre = transform.TransformPoint(center);
			r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
			half = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f - r, 0f);
		}

		public override Bounds bounds
		{
			get
			{
				Capsule(out Vector3 c, out float r, out float half);
				return new Bounds(c, new Vector3(2f * r, 2f * (half + r), 2f * r));
			}
		}

		// Nothing blocks the way in the stand-in: the controller goes the whole offset.
		public void Move(Vector3 motion)
		{
			transform.position += motion;
			velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
		}
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;

		// Forces need the simulation, which the stand-in does not run.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { }
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
		// A body that nothing moves is at rest.
		public bool IsSleeping() => velocity == Vector3.zero && angularVelocity == Vector3.zero;
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public sealed class Cloth : Component
	{
		public bool enabled { get; set; } = true;
		public CapsuleCollider[] capsuleColliders { get; set; } = new CapsuleCollider[0];
	}
}
