/*
 * Organises patrol areas into a tree under a Compound and keeps each area's patrol squads spawned.
 * Leaf areas register with the TileMap in Awake to get an ID. In Start each area gathers its
 * subtree's IDs into m_PatrolAreaIDs, and an area that still has no parent attaches itself to the
 * global compound. AssignParent hands one Compound to the whole subtree, and spawning, spawn-point
 * registration and reinforcement requests all go through that Compound. CheckPatrolSquadsAreValid
 * walks the tree and refills each SquadSize slot whose squad is gone once its respawn delay has
 * passed, while SaveGame.OnReset restores the per-slot state and the spawn-once flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CompoundArea : MonoBehaviour, ILoadSave
{
	/// <summary>
	/// One patrol slot. min and max bound the size that GetSquadSize picks, and the hidden fields
	/// hold runtime state. m_SquadID is -1 while no squad is alive, and m_TimeOfDeath records when
	/// the last squad was lost.
	/// </summary>
	[Serializable]
	public struct SquadSize
	{
		public int min;

		public int max;

		[HideInInspector]
		public int m_SquadID;

		[HideInInspector]
		public float m_TimeOfDeath;

		[HideInInspector]
		public List<Vector3> m_SquadPositions;

		[HideInInspector]
		public Vector3 m_AverageSquadPosition;

		[HideInInspector]
		public bool m_HasBeenDespawned;
	}

	public class SaveCompoundArea : SaveComponentBase
	{
		public SquadSize[] m_PatrolSquadSizes;

		public SaveCompoundArea()
		{
		}

		public SaveCompoundArea(CompoundArea parent)
		{
		}
	}

	public bool m_IsGlobalCompound;

	public SquadSize[] m_PatrolSquadSizes;

	/// <summary>
	/// Tile map IDs this area's squads may patrol. Start rebuilds the list so that it covers every
	/// leaf area below this one.
	/// </summary>
	public List<uint> m_PatrolAreaIDs = new List<uint>();

	/// <summary>
	/// Seconds a slot waits after losing its squad before a new squad may spawn.
	/// </summary>
	private float m_PatrolRespawnTime = 200f;

	public bool m_ForceSpawnOnceAtStart;

	/// <summary>
	/// Copy of the inspector value. OnReset restores it because a spawn attempt clears
	/// m_ForceSpawnOnceAtStart.
	/// </summary>
	public bool m_ForceSpawnOnceAtStartBackup;

	public District m_District;

	[Range(0f, 1f)]
	public float m_MinimumSpawnProgression;

	/// <summary>
	/// Width of the progression window used for spawning. Progression is clamped to [min, min +
	/// 0.2], and the upper bound is capped at 1.
	/// </summary>
	private float m_MaxSpawnProgressionOffset = 0.2f;

	public float m_PopulationDensity = 1f;

	public float m_PopulationWealth = 1f;

	/// <summary>
	/// Top Compound of the tree, set through AssignParent. It stays null until then, and the
	/// spawning and forwarding methods depend on it.
	/// </summary>
	private Compound m_Parent;

	public List<CompoundArea> m_Areas;

	private ushort _TileMapID;

	[HideInInspector]
	public List<ArrestGroup> m_ArrestGroups = new List<ArrestGroup>();

	[HideInInspector]
	public bool m_IsSecure;

	public bool m_KillOnSight;

	private Color[] debugCols = new Color[6]
	{
		Color.red,
		Color.green,
		Color.blue,
		Color.yellow,
		Color.cyan,
		Color.magenta
	};

	public GroupID GetGroup()
	{
		if (m_Parent != null)
		{
			return m_Parent.GetGroup();
		}
		return GroupID.Corporate;
	}

	/// <summary>
	/// Returns this area's own district if it is set, otherwise the parent's district, otherwise
	/// NONE. The self check prevents a compound from recursing into itself.
	/// </summary>
	public District GetDistrict()
	{
		if (m_District != 0)
		{
			return m_District;
		}
		if (m_Parent != null && m_Parent != this)
		{
			return m_Parent.GetDistrict();
		}
		return District.NONE;
	}

	/// <summary>
	/// Reuses a group that is still gathering, lies within 40 units, has the same secure flag and
	/// has fewer than 6 members. Otherwise it creates a new group at _pos.
	/// </summary>
	public ArrestGroup GetArrestGroup(Vector3 _pos, bool _inSecure)
	{
		foreach (ArrestGroup mArrestGroup in m_ArrestGroups)
		{
			if (mArrestGroup.m_Gathering && (mArrestGroup.GetPos() - _pos).magnitude < 40f && mArrestGroup.m_InSecure == _inSecure && mArrestGroup.GetCount() < 6)
			{
				return mArrestGroup;
			}
		}
		// New groups are added both to this area's list and to AIWorld's global list.
		ArrestGroup arrestGroup = new ArrestGroup(this, _inSecure);
		arrestGroup.SetPos(_pos);
		m_ArrestGroups.Add(arrestGroup);
		AIWorld.Get().m_ArrestGroups.Add(arrestGroup);
		return arrestGroup;
	}

	public ushort m_TileMapID => _TileMapID;

	public virtual void FromSave(SaveComponentBase _saved)
	{
		// Applies the same slot reset as Awake and OnReset.
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			m_PatrolSquadSizes[i].min = Mathf.Max(m_PatrolSquadSizes[i].min, 1);
			m_PatrolSquadSizes[i].max = Mathf.Max(m_PatrolSquadSizes[i].min, m_PatrolSquadSizes[i].max);
			m_PatrolSquadSizes[i].m_SquadID = -1;
			m_PatrolSquadSizes[i].m_TimeOfDeath = 0f - m_PatrolRespawnTime;
			m_PatrolSquadSizes[i].m_HasBeenDespawned = false;
		}
	}

	public virtual SaveComponentBase CreateSave()
	{
		return new SaveCompoundArea(this);
	}

	/// <summary>
	/// For two specific compounds, identified by object name and district, adds the CompoundArea of
	/// a named child transform to m_Areas. The Contains checks keep the repeated calls from Awake
	/// and AssignParent from adding duplicates.
	/// </summary>
	private void HACKFIX()
	{
		if (base.name.Equals("Compound_B") && m_District == District.Grid)
		{
			foreach (Transform item in base.transform)
			{
				if (item.name.Equals("Streets_HQ"))
				{
					CompoundArea component = item.GetComponent<CompoundArea>();
					if (!m_Areas.Contains(component))
					{
						m_Areas.Add(component);
					}
				}
			}
		}
		if (!base.name.Equals("Compound_Manufacturing") || m_District != District.Industrial)
		{
			return;
		}
		foreach (Transform item2 in base.transform)
		{
			if (item2.name.Equals("Compound_B_facilityMain"))
			{
				CompoundArea component2 = item2.GetComponent<CompoundArea>();
				if (!m_Areas.Contains(component2))
				{
					m_Areas.Add(component2);
				}
			}
		}
	}

	protected virtual void Awake()
	{
		HACKFIX();
		m_ForceSpawnOnceAtStartBackup = m_ForceSpawnOnceAtStart;
		if (m_PatrolSquadSizes == null)
		{
			m_PatrolSquadSizes = new SquadSize[0];
		}
		else
		{
			for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
			{
				// Keeps min at 1 or more and max at min or more. For example, min 0 and max 0
				// become 1 and 1.
				m_PatrolSquadSizes[i].min = Mathf.Max(m_PatrolSquadSizes[i].min, 1);
				m_PatrolSquadSizes[i].max = Mathf.Max(m_PatrolSquadSizes[i].min, m_PatrolSquadSizes[i].max);
				m_PatrolSquadSizes[i].m_SquadID = -1;
				// A death time of minus the delay makes timeOfDeath + delay equal 0, so the
				// respawn check passes from the first frame.
				m_PatrolSquadSizes[i].m_TimeOfDeath = 0f - m_PatrolRespawnTime;
				m_PatrolSquadSizes[i].m_HasBeenDespawned = false;
			}
		}
		m_MinimumSpawnProgression = Mathf.Clamp01(m_MinimumSpawnProgression);
		// The TileMap must be initialised before any area registers with it.
		if (TileMap.Get() != null && !TileMap.Get().m_Init)
		{
			TileMap.Get().Init();
		}
		// Only leaf areas of non-global compounds get their own tile map ID. Areas with children
		// cover their children's IDs instead.
		if ((m_Areas != null && m_Areas.Count != 0) || m_IsGlobalCompound)
		{
			return;
		}
		_TileMapID = TileMap.Get().RegisterCompoundArea(this);
		m_PatrolAreaIDs.Add((uint)this.m_TileMapID);
	}

	protected virtual void Start()
	{
		// Rebuilds the ID lists of this whole subtree before the orphan handling below merges
		// them.
		List<uint> tileMapIDs = GetTileMapIDs();
		if (m_Parent == null)
		{
			Debug.LogError("All compound areas must have a Compound at the top of its chain: " + base.name, base.transform);
			// An orphan area is added to the global compound's areas, and its IDs are merged into
			// the global list without duplicates.
			Compound globalCompound = Manager.GetGlobalCompound();
			globalCompound.m_Areas.Add(this);
			for (int i = 0; i < tileMapIDs.Count; i++)
			{
				bool flag = false;
				for (int j = 0; j < globalCompound.m_PatrolAreaIDs.Count && !flag; j++)
				{
					if (globalCompound.m_PatrolAreaIDs[j] == tileMapIDs[i])
					{
						flag = true;
					}
				}
				if (!flag)
				{
					globalCompound.m_PatrolAreaIDs.Add(tileMapIDs[i]);
				}
			}
			AssignParent(globalCompound);
		}
		m_IsSecure = (bool)TileMap.Get() && TileMap.Get().IsTileSecure(base.transform.position);
		// Unsubscribed in OnDestroy.
		SaveGame.OnReset += OnReset;
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void OnReset(int pass, bool lastPass)
	{
		m_ForceSpawnOnceAtStart = m_ForceSpawnOnceAtStartBackup;
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			m_PatrolSquadSizes[i].min = Mathf.Max(m_PatrolSquadSizes[i].min, 1);
			m_PatrolSquadSizes[i].max = Mathf.Max(m_PatrolSquadSizes[i].min, m_PatrolSquadSizes[i].max);
			m_PatrolSquadSizes[i].m_SquadID = -1;
			m_PatrolSquadSizes[i].m_TimeOfDeath = 0f - m_PatrolRespawnTime;
			m_PatrolSquadSizes[i].m_HasBeenDespawned = false;
		}
	}

	public static void FixAllNullAreas()
	{
		CompoundArea[] array = UnityEngine.Object.FindObjectsOfType<CompoundArea>();
		foreach (CompoundArea compoundArea in array)
		{
			compoundArea.FixNullAreas();
		}
	}

	/// <summary>
	/// Stepping i back after RemoveAt re-checks the element that moved into slot i, so adjacent
	/// nulls are all removed.
	/// </summary>
	private void FixNullAreas()
	{
		for (int i = 0; i < m_Areas.Count; i++)
		{
			if (m_Areas[i] == null)
			{
				Debug.LogWarning("Fixing null area for compoundArea: " + Utils.fullname(base.transform));
				m_Areas.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Passes the same Compound down the whole subtree. Every nested area therefore refers to the
	/// top Compound, not to its immediate container.
	/// </summary>
	public void AssignParent(Compound c)
	{
		HACKFIX();
		m_Parent = c;
		if (m_Areas != null)
		{
			for (int i = 0; i < m_Areas.Count; i++)
			{
				if (m_Areas[i] == null)
				{
					Debug.LogError("Blank area entry in Comound: " + Utils.fullname(base.transform), base.transform);
				}
				else
				{
					m_Areas[i].AssignParent(c);
				}
			}
		}
	}

	/// <summary>
	/// Returns this area's own ID if it has no children. Otherwise it returns the concatenated IDs
	/// of every leaf below, and it replaces each visited area's m_PatrolAreaIDs along the way.
	/// </summary>
	private List<uint> GetTileMapIDs()
	{
		m_PatrolAreaIDs = new List<uint>();
		if (m_Areas == null || m_Areas.Count == 0)
		{
			m_PatrolAreaIDs.Add(m_TileMapID);
		}
		else
		{
			for (int i = 0; i < m_Areas.Count; i++)
			{
				if (m_Areas[i] != null)
				{
					m_PatrolAreaIDs.AddRange(m_Areas[i].GetTileMapIDs());
				}
				else
				{
					Debug.LogError("null area for Compound " + Utils.fullname(base.transform));
				}
			}
		}
		return m_PatrolAreaIDs;
	}

	/// <summary>
	/// With debug enabled, draws a line from the area to each conscious, living squad member. Lines
	/// are coloured by slot index modulo 6, and the method then recurses into child areas.
	/// </summary>
	protected void DebugPatrols()
	{
		if (!DebugOptions.ms_DebugEnabled)
		{
			return;
		}
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			if (m_PatrolSquadSizes[i].m_SquadID >= 0 && SquadManager.Get().IsSquadValid(m_PatrolSquadSizes[i].m_SquadID))
			{
				foreach (UID squadMember in SquadManager.Get().GetSquadMembers(m_PatrolSquadSizes[i].m_SquadID))
				{
					if (squadMember.m_Concious && !squadMember.m_Dead)
					{
						VelleZo.DrawLine(base.transform.position, squadMember.transform.position, debugCols[i % 6], DebugLineType.Compound);
					}
				}
			}
		}
		if (m_Areas == null)
		{
			return;
		}
		for (int j = 0; j < m_Areas.Count; j++)
		{
			if (m_Areas[j] != null)
			{
				m_Areas[j].DebugPatrols();
			}
		}
	}

	public bool CheckSpawnPointValid(UID _uid)
	{
		return _uid.GetComponent<SpawnData>() != null;
	}

	public void InstantlyReplenishPatrolSquads()
	{
		CheckPatrolSquadsAreValid(resetDeathTimers: true);
	}

	/// <summary>
	/// Backdates each slot's death time by one second more than the delay, so the respawn check
	/// passes at once for empty slots.
	/// </summary>
	private void ResetDeathTimers()
	{
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			m_PatrolSquadSizes[i].m_TimeOfDeath = Time.time - m_PatrolRespawnTime - 1f;
		}
	}

	/// <summary>
	/// For each slot, an invalid squad frees the slot and starts the delay, a live squad is only
	/// logged, and an empty slot may spawn a new squad. The method then recurses into child areas
	/// with the same flag.
	/// </summary>
	public void CheckPatrolSquadsAreValid(bool resetDeathTimers = false)
	{
		if (DebugOptions.Get().m_NoEnemies)
		{
			return;
		}
		if (resetDeathTimers)
		{
			ResetDeathTimers();
		}
		AIWorld aIWorld = AIWorld.Get();
		// Without an available spawn point, only the global compound carries on. Other areas
		// return here, which also skips their children.
		SpawnData closestAvailableSpawnPoint = GetParent().GetClosestAvailableSpawnPoint(base.transform.position);
		if (closestAvailableSpawnPoint == null && !m_IsGlobalCompound)
		{
			return;
		}
		float num2 = aIWorld.DistToFocus2D(base.transform.position);
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			// The squad is gone, so the slot is freed and the respawn delay starts now.
			if (m_PatrolSquadSizes[i].m_SquadID >= 0 && !SquadManager.Get().IsSquadValid(m_PatrolSquadSizes[i].m_SquadID))
			{
				m_PatrolSquadSizes[i].m_SquadID = -1;
				m_PatrolSquadSizes[i].m_TimeOfDeath = Time.time;
			}
			else if (m_PatrolSquadSizes[i].m_SquadID != -1)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.ScreenLog("SquadManager", "Compound:  " + base.name + " Valid Squads i" + i + " dist " + num2 + " squadID: " + m_PatrolSquadSizes[i].m_SquadID);
				}
			}
			else
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.ScreenLog("SquadManager", "Compound:  " + base.name + " No Squads i" + i + " dist " + num2 + " age: " + (Time.time - m_PatrolSquadSizes[i].m_TimeOfDeath) + " req: " + m_PatrolRespawnTime);
				}
				// An empty slot is skipped unless spawning is forced, or unless the area is within
				// spawn distance of the focus and the delay has passed. For example, a squad lost
				// at 100s allows a respawn at 300s.
				if (!m_ForceSpawnOnceAtStart && (!(num2 < aIWorld.m_SquadSpawnDistance) || !(m_PatrolSquadSizes[i].m_TimeOfDeath + m_PatrolRespawnTime <= Time.time)))
				{
					continue;
				}
				if (m_ForceSpawnOnceAtStart)
				{
					Debug.LogError(Utils.fullname(base.transform) + " Compound set to m_ForceSpawnOnceAtStart");
				}
				UID uID = null;
				// The squad spawns at the nearest graph node within 80 units. Normal spawns
				// require that node to be off screen; forced spawns do not.
				uID = (m_ForceSpawnOnceAtStart ? aIWorld.FindNearestGroup2D(GroupID.GraphNodes, base.transform.position, 80f) : aIWorld.FindNearestGroup2D(GroupID.GraphNodes, base.transform.position, 80f, CheckOffScreen));
				if (uID == null)
				{
					// If no node is found the whole call ends, so later slots and child areas wait
					// until the next call.
					return;
				}
				int squadSize = GetSquadSize(m_PatrolSquadSizes[i]);
				Transform transform = uID.transform;
				if (transform == null && closestAvailableSpawnPoint != null)
				{
					transform = closestAvailableSpawnPoint.transform;
				}
				// Same clamped progression that GetProgression returns.
				float a = Mathf.Clamp(ProgressionManager.progression, m_MinimumSpawnProgression, Mathf.Clamp01(m_MinimumSpawnProgression + m_MaxSpawnProgressionOffset));
				int num3 = m_Parent.SpawnPatrolSquadOfFixedSize(squadSize, m_PatrolAreaIDs, a, transform, m_ForceSpawnOnceAtStart);
				if (DebugOptions.ms_DebugEnabled)
				{
					Debug.Log("Initial spawn patrol < " + num3 + " > for compound < " + base.name + " > at : " + closestAvailableSpawnPoint.transform.position);
					Debug.Log("Time: " + Time.timeSinceLevelLoad + "CheckPatrolSquadsAreValid SpawnSquad " + num3 + " dist " + num2 + " timeOfDeath " + m_PatrolSquadSizes[i].m_TimeOfDeath + " no pos  compound " + base.name);
				}
				// If the spawn fails, the slot stays empty with its old death time, so the next
				// call tries again.
				if (num3 >= 0)
				{
					m_PatrolSquadSizes[i].m_SquadID = num3;
					m_PatrolSquadSizes[i].m_TimeOfDeath = -1f;
				}
				// The force flag covers a single attempt, whether or not that attempt succeeded.
				m_ForceSpawnOnceAtStart = false;
			}
		}
		if (m_Areas == null)
		{
			return;
		}
		for (int j = 0; j < m_Areas.Count; j++)
		{
			if (m_Areas[j] != null)
			{
				m_Areas[j].CheckPatrolSquadsAreValid(resetDeathTimers);
			}
			else
			{
				Debug.LogError(" null area in compound " + Utils.fullname(base.transform));
			}
		}
	}

	private bool CheckOffScreen(UID _uid)
	{
		if (SrUtils.CheckPointOnScreen(_uid.transform.position))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True if any slot here, or in any descendant area, reports combat.
	/// </summary>
	public virtual bool HasSquadsInCombat()
	{
		for (int i = 0; i < m_PatrolSquadSizes.Length; i++)
		{
			if (SquadManager.Get().IsInCombat(m_PatrolSquadSizes[i].m_SquadID))
			{
				return true;
			}
		}
		for (int j = 0; j < m_Areas.Count; j++)
		{
			if (m_Areas[j].HasSquadsInCombat())
			{
				return true;
			}
		}
		return false;
	}

	private void OnDrawGizmos()
	{
		// Compounds draw no icon here. Areas get one of two icons, depending on whether they have
		// child areas.
		if (GetComponent<Compound>() == null)
		{
			if (m_Areas != null && m_Areas.Count > 0)
			{
				Gizmos.DrawIcon(base.transform.position, "CompoundAreaWithChildren.png");
			}
			else
			{
				Gizmos.DrawIcon(base.transform.position, "CompoundArea.png");
			}
		}
	}

	public void OnDrawGizmosSelected()
	{
		DrawChildLines();
	}

	/// <summary>
	/// Draws orange lines from the area to each child and recurses. A leaf area instead draws a
	/// yellow line down to the Ground layer, hit within 200 units.
	/// </summary>
	private void DrawChildLines()
	{
		if (m_Areas != null && m_Areas.Count > 0)
		{
			for (int i = 0; i < m_Areas.Count; i++)
			{
				Color col = new Color(1f, 0.5f, 0f);
				if ((bool)m_Areas[i])
				{
					VelleZo.DrawGizmoLine(m_Areas[i].transform.position, base.transform.position, col, DebugLineType.StatePatrol);
					m_Areas[i].DrawChildLines();
				}
			}
			return;
		}
		RaycastHit hitInfo = default(RaycastHit);
		if (Physics.Raycast(base.transform.position, -Vector3.up, out hitInfo, 200f, 1 << LayerMask.NameToLayer("Ground")))
		{
			VelleZo.DrawGizmoLine(base.transform.position, hitInfo.point, Color.yellow, DebugLineType.StatePatrol);
		}
	}

	/// <summary>
	/// Climbs the transform parents while each one carries a CompoundArea and returns the highest
	/// one reached. If the direct parent has none, it returns this area.
	/// </summary>
	private CompoundArea GetTopParent()
	{
		CompoundArea result = this;
		for (Transform parent = base.transform.parent; parent != null; parent = parent.parent)
		{
			CompoundArea component = parent.GetComponent<CompoundArea>();
			if (component != null)
			{
				result = component;
				continue;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Rescales progression so that 0 lands at the minimum and 1 stays at 1. For example, min 0.5
	/// and progression 0.75 give 1 − 0.25 / 0.5 = 0.5, and squad bounds 2 to 6 then give floor(4) =
	/// 4 before the parent applies its offset. Lerp clamps its factor, so progression below the
	/// minimum yields ss.min.
	/// </summary>
	public int GetSquadSize(SquadSize ss)
	{
		float num = m_MinimumSpawnProgression;
		if (m_MinimumSpawnProgression < 1f)
		{
			num = 1f - (1f - ProgressionManager.progression) / (1f - m_MinimumSpawnProgression);
		}
		int num2 = Mathf.FloorToInt(Mathf.Lerp(ss.min, ss.max, num));
		return m_Parent.OffsetPatrolCount(num2);
	}

	public virtual void RegisterSpawnPoint(SpawnData s)
	{
		if (m_Parent == null)
		{
			Debug.LogError(base.name + " Compound Area has no parent", base.gameObject);
		}
		else
		{
			m_Parent.RegisterSpawnPoint(s);
		}
	}

	/// <summary>
	/// Forwarded to the parent Compound, so m_Parent must already be set.
	/// </summary>
	public float RequestReinforcements(float threat, Vector3 pos, float progression, bool _alarm = false, GroupID _group = GroupID.None)
	{
		return m_Parent.RequestReinforcements(threat, pos, progression, _alarm, _group);
	}

	/// <summary>
	/// For example, min 0.3 with progression 0.9 gives 0.5, and progression 0.1 gives 0.3.
	/// </summary>
	public float GetProgression()
	{
		return Mathf.Clamp(ProgressionManager.progression, m_MinimumSpawnProgression, Mathf.Clamp01(m_MinimumSpawnProgression + m_MaxSpawnProgressionOffset));
	}

	public Compound GetParent()
	{
		return m_Parent;
	}
}
