// Part of the engine stand-in: the navigation mesh (plain: with no baked mesh the ground, the colliders that rays hit,
// counts as walkable everywhere: a position samples to the ground (not a character's capsule) above or below it within reach, a path is the
// straight way between its ends, a ray along the mesh meets no edge and there are no edges to find; an agent keeps
// its settings and, given a destination or asked for a path, holds that way there as its path, without moving
// itself). These are the pre-5.5 types of namespace UnityEngine that the code names.
namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
	public enum ObstacleAvoidanceType { NoObstacleAvoidance }
	public enum NavMeshObstacleShape { Box = 1 }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_corners = new Vector3[0];

		public Vector3[] corners => (Vector3[])m_corners.Clone();
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		internal NavMeshPath Copy() => new NavMeshPath { m_corners = (Vector3[])m_corners.Clone(), status = status };
	}

	public static class NavMesh
	{
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			// The characters' capsules are no ground.
			RaycastHit ground = default(RaycastHit);
			foreach (RaycastHit h in Physics.RaycastAll(sourcePosition + Vector3.up * maxDistance, Vector3.down, 2f * maxDistance))
				if (!(h.collider is CharacterController) && (ground.collider == null || h.distance < ground.distance))
					ground = h;
			bool found = ground.collider != null && Vector3.Distance(ground.point, sourcePosition) <= maxDistance;
			hit = found ? new NavMeshHit { position = ground.point, normal = ground.normal } : NoHit;
			return found;
		}

		// Nothing blocks the way: the cast ends at the target.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition };
			return false;
		}

		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
		{
			hit = NoHit;
			return false;
		}

		static NavMeshHit NoHit => new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity) };

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.m_corners = new Vector3[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public sealed class NavMeshAgent : Behaviour
	{
		NavMeshPath m_path = new NavMeshPath();

		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float baseOffset { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool autoRepath { get; set; } = true;
		public bool autoTraverseOffMeshLink { get; set; } = true;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public int areaMask { get; set; } = -1;
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
		bool m_stopped;
		public Vector3 velocity { get; set; }

		public bool pathPending => false;
		bool hasPath => m_path.m_corners.Length > 0;
		public NavMeshPathStatus pathStatus => m_path.status;
		public Vector3 pathEndPosition => hasPath ? m_path.m_corners[m_path.m_corners.Length - 1] : transform.position;
		public Vector3 steeringTarget => m_path.m_corners.Length > 1 ? m_path.m_corners[1] : transform.position;
		public float remainingDistance => hasPath ? Vector3.Distance(transform.position, pathEndPosition) : 0f;
		public Vector3 desiredVelocity => m_stopped || !hasPath ? Vector3.zero : (steeringTarget - transform.position).normalized * speed;
		public Vector3 nextPosition
		{
			get => transform.position;
			set { if (updatePosition) transform.position = value; }
		}

		// No off-mesh links without a navigation mesh.
		public bool isOnOffMeshLink => false;
		public OffMeshLinkData currentOffMeshLinkData => default(OffMeshLinkData);
		public OffMeshLinkData nextOffMeshLinkData => default(OffMeshLinkData);
		public void CompleteOffMeshLink() { }

		public NavMeshPath path
		{
			get => m_path.Copy();
			set => m_path = value.Copy();
		}

		// The straight way to the destination is the path, set or calculated.
		public bool SetDestination(Vector3 target) => CalculatePath(target, m_path = new NavMeshPath());

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);

		void ResetPath() => m_path = new NavMeshPath();

		public bool Warp(Vector3 newPosition)
		{
			transform.position = newPosition;
			ResetPath();
			return true;
		}

		public void Stop() => m_stopped = true;
		public void Resume() => m_stopped = false;
	}

	public sealed class NavMeshObstacle : Behaviour
	{
		public NavMeshObstacleShape shape { get; set; }
		public bool carving { get; set; }
		public bool carveOnlyStationary { get; set; } = true;
		public float carvingMoveThreshold { get; set; } = 0.1f;
		public float carvingTimeToStationary { get; set; } = 0.5f;
	}

	public sealed class OffMeshLink : Component
	{
		public bool activated { get; set; } = true;
		public bool occupied => false;
		public bool biDirectional { get; set; } = true;
		public int area { get; set; }
		public Transform startTransform { get; set; }
		public Transform endTransform { get; set; }
		public void UpdatePositions() { }
	}

	public struct OffMeshLinkData
	{
		public bool valid { get; }
		public Vector3 startPos { get; }
		public Vector3 endPos { get; }
		public OffMeshLink offMeshLink { get; }
	}
}

namespace UnityEngine.AI
{
	// Two of the project's files name this namespace (the engine's later home of the navigation types) without
	// using anything from it; the code itself uses the types above, so only the namespace is given here.
	public enum NavMeshBuildDebugFlags { }
}
