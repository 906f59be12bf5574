/*
 * At Start, builds one FakeEnemy for the prefab and hands it to FakeCivManager. The FakeEnemy is
 * tied to the compound area's patrol area IDs, a new squad in the prefab's UID group, and a start
 * graph node. If no node is assigned, the nearest graph node within 30 units is used. Save-game
 * resets rerun Start on their last pass, and Respawn forwards to the FakeEnemy.
 */
using UnityEngine;

public class SpawnSpecificEnemy : MonoBehaviour
{
	public Transform m_Prefab;

	public GraphNode m_StartNode;

	private FakeEnemy m_FakeEnemy;

	public float m_MechRadius = 0f;

	/// <summary>
	/// Copied to the FakeEnemy's m_TimeToRespawn.
	/// </summary>
	public float m_TimeBeforeRespawnAfterDeath = 1800f;

	public void Start()
	{
		CompoundArea compoundArea = TileMap.Get().GetCompoundArea(this.transform.position);
		// Without a compound area, nothing is created and Respawn would have no FakeEnemy to use.
		if (!compoundArea)
		{
			UnityEngine.Debug.LogErrorFormat("No compound area found for location {0}", new object[]
			{
				this.transform.position
			});
			return;
		}
		System.Collections.Generic.List<uint> areaIDs = compoundArea.m_PatrolAreaIDs;
		// The prefab must carry a UID, whose group sets both the squad and the enemy.
		GroupID group = this.m_Prefab.GetComponent<UID>().m_Group;
		if (this.m_StartNode == null)
		{
			Vector3 searchLocation = base.transform.position;
			System.Collections.Generic.List<UID> list = AIWorld.Get().FindGroup(GroupID.GraphNodes, searchLocation, 30f, null, false);
			if (list != null && list.Count > 0)
			{
				// Sorting by ascending distance puts the closest node at index 0.
				list.Sort((UID p1, UID p2) => (p1.transform.position - searchLocation).magnitude.CompareTo((p2.transform.position - searchLocation).magnitude));
				this.m_StartNode = list[0].GetComponent<GraphNode>();
			}
		}
		// A squad is created even when no start node is found.
		int squadID = SquadManager.Get().CreateNewSquad(group, false, null, false);
		if (this.m_StartNode != null)
		{
			this.m_FakeEnemy = new FakeEnemy(this.m_Prefab, areaIDs, squadID, this.transform.position, this.m_StartNode, group, this.m_MechRadius);
			this.m_FakeEnemy.m_TimeToRespawn = this.m_TimeBeforeRespawnAfterDeath;
			FakeCivManager.Get().AddEnemy(this.m_FakeEnemy);
		}
		else
		{
			UnityEngine.Debug.LogError(" SpawnSpecificEnemy not set startnode " + Utils.fullname(base.transform), base.gameObject);
		}
	}

	private void Awake()
	{
		SaveGame.OnReset += this.OnReset;
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= this.OnReset;
	}

	private void OnReset(int _pass, bool _lastPass)
	{
		// Start reruns only on the last reset pass. A start node found earlier is kept, so the
		// search is not repeated.
		if (_lastPass)
		{
			this.Start();
		}
	}

	public void OnDrawGizmos()
	{
		Gizmos.DrawIcon(base.transform.position + base.transform.up, "gizmoButton_on.png");
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawIcon(base.transform.position + base.transform.up, "gizmoButton_on.png");
		// The circle shows m_MechRadius.
		VelleZo.DrawGizmoCircle(base.transform.position, this.m_MechRadius);
	}

	public void Respawn()
	{
		this.m_FakeEnemy.Respawn();
	}
}
