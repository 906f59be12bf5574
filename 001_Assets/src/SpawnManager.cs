/*
 * Builds a deck of spawn cards for each faction from the enemy definitions and draws from it by
 * progression to make up squads whose combined threat covers a requested amount. The first member
 * spawned in a squad becomes its leader with a patrol-graph state, and the others are pushed
 * squad-member and follow states with offsets from the squad template. Fixed-size patrol squads
 * are only registered with FakeCivManager as FakeEnemySquad records and are not instantiated here.
 * VIPs are looked up by id, moved onto the ground and navmesh, and spawned into a new Civs squad
 * unless one is given. Awake stores the single instance that the static helpers reach through Get,
 * so no spawning can run before Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

public class SpawnManager : MonoBehaviour
{
	private const float ms_SpawnSquadEveryXSquareMeters = 60f;

	[HideInInspector]
	public int m_UidCounter;

	[HideInInspector]
	public float m_TestProgression;

	[HideInInspector]
	public List<SpawnManager_EnemyEntry> m_EnemyDefinitions = new List<SpawnManager_EnemyEntry>();

	[HideInInspector]
	public List<SpawnManager_VIPEntry> m_VIPDefinitions = new List<SpawnManager_VIPEntry>();

	public SquadTemplate m_SquadTemplate;

	public AIEntity[] m_DoctorPrefabs;

	public AIEntity[] m_ScientistPrefabs;

	/// <summary>
	/// Static, so the count is shared by every SpawnManager and carries across scene loads;
	/// SpawnEntityFromPrefab appends it to instance names.
	/// </summary>
	private static int m_TotalSpawned;

	/// <summary>
	/// One card list per group, filled once by CreateDeck; groups without an entry make GetNextCard
	/// return null.
	/// </summary>
	private Dictionary<GroupID, List<SpawnCard>> m_SpawnDecks = new Dictionary<GroupID, List<SpawnCard>>();

	/// <summary>
	/// Per-group cursor to the last card drawn, indexed by (int)GroupID, so every GroupID used here
	/// must be below 22.
	/// </summary>
	private int[] m_SpawnIndicies = new int[22];

	private static SpawnManager _instance;

	public SkyDropPod m_SkyDropPrefab;

	public Transform m_DeadBodySuspicionBubblePrefab;

	public Transform m_ExplosionSuspicionBubblePrefab;

	/// <summary>
	/// Returns the instance stored in Awake, or null before any Awake has run.
	/// </summary>
	public static SpawnManager Get()
	{
		return _instance;
	}

	/// <summary>
	/// Linear search that returns the first definition with a matching m_UID, or null if none
	/// matches.
	/// </summary>
	public SpawnManager_EnemyEntry GetEnemyDataFromUID(int uid)
	{
		foreach (SpawnManager_EnemyEntry spawnManager_EnemyEntry in m_EnemyDefinitions)
		{
			if (spawnManager_EnemyEntry.m_UID == uid)
			{
				return spawnManager_EnemyEntry;
			}
		}
		return null;
	}

	/// <summary>
	/// Collects the cards of every definition in the group, in definition order; a second call for
	/// the same group only logs and keeps the existing deck.
	/// </summary>
	private void CreateDeck(GroupID _id)
	{
		if (m_SpawnDecks.ContainsKey(_id))
		{
			Debug.LogError("Trying to create a deck that already exists.");
			return;
		}
		List<SpawnCard> list = new List<SpawnCard>();
		for (int i = 0; i < m_EnemyDefinitions.Count; i++)
		{
			if (m_EnemyDefinitions[i].m_Group == _id)
			{
				List<SpawnCard> collection = m_EnemyDefinitions[i].CreateCards();
				list.AddRange(collection);
			}
		}
		m_SpawnDecks.Add(_id, list);
		m_SpawnIndicies[(int)_id] = 0;
	}

	/// <summary>
	/// Walks from index 1 up and swaps each card with the slot at floor(value * i); because
	/// Random.value can be exactly 1, that slot may be i itself. With three cards, i=1 picks 0 or 1
	/// and i=2 picks 0, 1 or 2.
	/// </summary>
	private void ShuffleDeck(GroupID _id)
	{
		if (!m_SpawnDecks.ContainsKey(_id))
		{
			return;
		}
		for (int i = 1; i < m_SpawnDecks[_id].Count; i++)
		{
			SpawnCard spawnCard = m_SpawnDecks[_id][i];
			int index = Mathf.FloorToInt(UnityEngine.Random.value * (float)i);
			m_SpawnDecks[_id][i] = m_SpawnDecks[_id][index];
			m_SpawnDecks[_id][index] = spawnCard;
		}
	}

	/// <summary>
	/// Moves the cursor forward before reading, so the first draw from a new deck looks at index 1
	/// and wraps to 0 at the end. A card is valid when progression lies in its inclusive min/max
	/// range and its enemy is spawnable. If the cursor comes back to where it started with nothing
	/// valid, an error is logged and that card is returned anyway. The result is null only when the
	/// group has no deck.
	/// </summary>
	private SpawnCard GetNextCard(GroupID _id, float progression, bool shuffleCard = true)
	{
		SpawnCard spawnCard = null;
		if (m_SpawnDecks.ContainsKey(_id))
		{
			List<SpawnCard> list = m_SpawnDecks[_id];
			int num = m_SpawnIndicies[(int)_id];
			while (spawnCard == null)
			{
				m_SpawnIndicies[(int)_id]++;
				int num2 = m_SpawnIndicies[(int)_id];
				if (num2 >= list.Count)
				{
					num2 = 0;
					m_SpawnIndicies[(int)_id] = 0;
				}
				if (list[num2].m_MinProgression <= progression && progression <= list[num2].m_MaxProgression && list[num2].m_Enemy.m_Spawnable)
				{
					spawnCard = list[num2];
				}
				// Swaps the card just looked at with a random earlier slot, so the deck keeps
				// reshuffling as it is drawn; at index 0 the swap does nothing.
				if (shuffleCard)
				{
					SpawnCard spawnCard2 = list[num2];
					int index = Mathf.FloorToInt(UnityEngine.Random.value * (float)num2);
					list[num2] = list[index];
					list[index] = spawnCard2;
				}
				if (num == num2 && spawnCard == null)
				{
					Debug.LogError("Somehow managed to cycle through all of the cards in the deck and not find any valid cards. progression: " + progression);
					spawnCard = list[num2];
				}
			}
		}
		return spawnCard;
	}

	/// <summary>
	/// Only these four groups get decks, and each is shuffled once here before any draw.
	/// </summary>
	private void Awake()
	{
		_instance = this;
		this.CreateDeck(GroupID.Police);
		this.ShuffleDeck(GroupID.Police);
		this.CreateDeck(GroupID.Corporate);
		this.ShuffleDeck(GroupID.Corporate);
		this.CreateDeck(GroupID.Russian);
		this.ShuffleDeck(GroupID.Russian);
		this.CreateDeck(GroupID.Eternals);
		this.ShuffleDeck(GroupID.Eternals);
	}

	private void Start()
	{
	}

	private bool ClampToFloor(ref Vector3 _pos)
	{
		// Starts 300 units above and casts 600 down, so floors up to 300 above or below the
		// position are found.
		Ray ray = new Ray(_pos + Vector3.up * 300f, Vector3.down);
		RaycastHit raycastHit;
		int mask = 16777215;
		if (Physics.Raycast(ray, out raycastHit, 600f, mask))
		{
			_pos = raycastHit.point;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Draws cards until the remaining threat reaches zero or below, so the last card may
	/// overshoot. Example: threat 5 with cards of threat 2 gives three cards and a total of 6. A
	/// threat of zero or less gives an empty list, and a missing card ends the loop with whatever
	/// was drawn so far.
	/// </summary>
	private List<SpawnCard> GetSpawnCards(GroupID groupID, float threat, float progression)
	{
		float num = threat;
		float num2 = 0f;
		string text = string.Empty;
		List<SpawnCard> list = new List<SpawnCard>();
		List<float> list2 = new List<float>();
		while (threat > 0f)
		{
			SpawnCard nextCard = this.GetNextCard(groupID, progression, true);
			if (nextCard == null)
			{
				VelleZo.LogErrorSQL("No spawn card found for group: " + groupID, null);
				break;
			}
			float num3 = nextCard.m_Enemy.m_Prefab.GetComponent<AIEntity>().GetThreat();
			threat -= num3;
			num2 += num3;
			if (DebugOptions.ms_DebugEnabled)
			{
				string text2 = text;
				text = string.Concat(new object[]
				{
					text2,
					" <",
					nextCard.m_Enemy.m_EnemyName,
					" : ",
					num3,
					"> "
				});
			}
			// Insertion into the parallel threat list keeps the result in descending threat order,
			// with a new card placed after existing cards of equal threat, so index 0 (the future
			// leader) holds the highest threat.
			int num4 = 0;
			while (num4 < list2.Count && list2[num4] > num3)
			{
				num4++;
			}
			list.Insert(num4, nextCard);
			list2.Insert(num4, num3);
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			Debug.Log(string.Concat(new object[]
			{
				"Threat value: ",
				num,
				" countered with cards of threat ",
				num2,
				" :: ",
				text
			}));
		}
		return list;
	}

	/// <summary>
	/// The offset depends only on the member's index in the squad template.
	/// </summary>
	private Vector3 GetSquadPositionOffset(int positionInSquad, int squadSize)
	{
		return this.m_SquadTemplate.GetPosOffset(positionInSquad);
	}

	/// <summary>
	/// Static wrapper that spawns through the instance and tags a successful spawn with the fake
	/// enemy it stands for.
	/// </summary>
	public static AIEntity SpawnFromPrefab(Transform _prefab, Vector3 _pos, FakeEnemy _fakeEnemy, int _squadID, List<uint> patrolAreaIDs = null)
	{
		AIEntity aientity = SpawnManager.Get().SpawnEntityFromPrefab(_prefab, patrolAreaIDs, _squadID, _pos, false);
		if (aientity != null)
		{
			aientity.m_FakeCiv = _fakeEnemy;
		}
		return aientity;
	}

	/// <summary>
	/// Spawns every card at the same position. The leader is the first card that actually spawns,
	/// tracked by spawnCount, while template offsets are taken by card index i. spawnCount is also
	/// passed on to SpawnEntity as the entity's spawn count.
	/// </summary>
	public static void SpawnFromCardList(List<SpawnCard> cards, Vector3 pos, List<uint> patrolAreaIDs, int newSquadID, Vector3 investigatePos, FakeEnemySquad _fakeSquad, ref List<AIEntity> _spawned)
	{
		AIEntity aientity = null;
		SpawnManager spawnManager = SpawnManager.Get();
		StatePatrolGraph spawnpg = null;
		int spawnCount = 0;
		for (int i = 0; i < cards.Count; i++)
		{
			Vector3 squadPositionOffset = spawnManager.GetSquadPositionOffset(i, cards.Count);
			if (cards[i].m_Enemy == null)
			{
				VelleZo.LogErrorSQL("SpawnFromCardList cards[i].m_Enemy==null i " + i, null);
			}
			else
			{
				AIEntity aientity2 = spawnManager.SpawnEntity(cards[i].m_Enemy, patrolAreaIDs, newSquadID, pos, false, spawnCount);
				if (!(aientity2 == null))
				{
					aientity2.m_FakeCiv = _fakeSquad;
					if (_spawned == null)
					{
						VelleZo.LogErrorSQL("SpawnFromCardList _spawned==null", null);
					}
					_spawned.Add(aientity2);
					if (spawnCount == 0)
					{
						if (DebugOptions.ms_DebugEnabled)
						{
							aientity2.Log("spawn as boss " + i, DebugLogLevel.INFO);
						}
						// The leader's patrol graph gets no start node here, unlike InitSquadBoss,
						// which starts from the spawn point's GraphNode.
						spawnpg = new StatePatrolGraph(aientity2.transform, null, null, true, false, false);
						if (aientity2.m_Stack == null)
						{
							VelleZo.LogErrorSQL(i + " SpawnFromCardList ai.m_Stack==null", null);
						}
						aientity2.m_Stack.Push(spawnpg, null);
						aientity = aientity2;
					}
					else
					{
						// Compares against the leader's group only to log a mismatch; the follower
						// is still added to the squad.
						if (aientity2.m_Group != aientity.m_Group)
						{
							Debug.LogError(string.Concat(new object[]
							{
								"ERROR: spawned a mixed group boss: ",
								aientity.m_Group,
								" ai ",
								aientity2.m_Group
							}));
						}
						if (DebugOptions.ms_DebugEnabled)
						{
							aientity2.Log("spawn as follower " + i, DebugLogLevel.INFO);
						}
						// The follow state is pushed after the squad-member state, so it sits
						// above it on the state stack.
						aientity2.m_Stack.Push(new SquadMemberState(aientity2.transform), null);
						aientity2.m_Stack.Push(new FollowState(aientity2.transform, aientity.transform, squadPositionOffset, false, true), null);
					}
					spawnCount++;
				}
			}
		}
	}

	/// <summary>
	/// Draws exactly count cards and keeps them sorted by descending threat, placing a new card
	/// after existing cards of equal threat because of the &gt;= test. Each comparison reads the
	/// threat from the prefab's AIEntity again.
	/// </summary>
	public List<SpawnCard> GetEntitiesToSpawn(GroupID group, float progression, int count)
	{
		List<SpawnCard> list = new List<SpawnCard>();
		while (count > 0)
		{
			SpawnCard nextCard = this.GetNextCard(group, progression, true);
			count--;
			float num = nextCard.m_Enemy.m_Prefab.GetComponent<AIEntity>().GetThreat();
			int num2 = 0;
			while (num2 < list.Count && list[num2].m_Enemy.m_Prefab.GetComponent<AIEntity>().GetThreat() >= num)
			{
				num2++;
			}
			list.Insert(num2, nextCard);
		}
		return list;
	}

	/// <summary>
	/// Returns -1 without spawning when there is no spawn point; otherwise it returns the new squad
	/// id, even when the ground raycast misses and nobody is spawned.
	/// </summary>
	public int SpawnReinforcementSquad(GroupID groupID, float threat, float progression, SpawnData spawnPoint, List<uint> patrolAreaIDs, Vector3 investigatePos)
	{
		if (spawnPoint == null)
		{
			Debug.LogError("Trying to spawn reinforcements with no valid spawn point: group " + groupID + ", threat " + threat);
			return -1;
		}
		float totalWanted = ProgressionManager.Get().GetTotalWanted();
		// A higher total wanted level pushes progression up before clamping to 0..1. Example:
		// progression 0.8 with wanted 10 gives 0.95; with wanted 13 it gives 1.1, which is clamped
		// to 1.
		if (totalWanted > 12f)
		{
			progression += 0.3f;
		}
		else if (totalWanted > 8f)
		{
			progression += 0.15f;
		}
		else if (totalWanted > 4f)
		{
			progression += 0.07f;
		}
		progression = Mathf.Clamp01(progression);
		List<SpawnCard> spawnCards = this.GetSpawnCards(groupID, threat, progression);
		AIEntity aientity = null;
		int num = SquadManager.Get().CreateNewSquad(groupID, true, null, false);
		Vector3 vector = spawnPoint.GetSpawnPoint();
		Ray ray = new Ray(vector + Vector3.up * 300f, Vector3.down);
		RaycastHit raycastHit;
		// Only the Ground layer is hit here; the spawn point is raised 0.3 above the hit point.
		int layerMask = 1 << LayerMaskSafe.NameToLayer("Ground");
		if (Physics.Raycast(ray, out raycastHit, 600f, layerMask))
		{
			vector = raycastHit.point;
			vector += Vector3.up * 0.3f;
			StatePatrolGraph spg = null;
			for (int i = 0; i < spawnCards.Count; i++)
			{
				Vector3 vector2 = this.GetSquadPositionOffset(i, spawnCards.Count);
				Vector3 vector3 = vector + vector2;
				// When the spawn interaction has a start point, every member spawns there and the
				// template offset is only used for the follower's follow state.
				if (spawnPoint.m_SpawnInteraction.m_InteractionData != null && spawnPoint.m_SpawnInteraction.m_InteractionData.Count > 0)
				{
					BasicInteractable.InteractionData interactionData = spawnPoint.m_SpawnInteraction.m_InteractionData[0];
					if (interactionData.m_StartPoint != null)
					{
						vector3 = interactionData.m_StartPoint.position;
					}
				}
				AIEntity aientity2 = this.SpawnEntity(spawnCards[i].m_Enemy, patrolAreaIDs, num, vector3, false, 0);
				if (!(aientity2 == null))
				{
					// State setup runs on the server or when no client is active, such as in
					// single-player.
					if (NetworkServer.active || !NetworkClient.active)
					{
						// The leader is chosen by card index, so it is the card with the highest
						// threat from GetSpawnCards, and it searches toward investigatePos.
						if (i == 0)
						{
							aientity2.Log("spawn as boss " + i, DebugLogLevel.INFO);
							this.InitSquadBoss(spawnPoint, patrolAreaIDs, ref aientity, out spg, aientity2);
							aientity2.StartSearch(false, investigatePos);
						}
						else
						{
							aientity2.Log("spawn as follower " + i, DebugLogLevel.INFO);
							InitSquadFollower(aientity, spg, vector2, aientity2);
						}
						// Every member gets the spawn interaction pushed last, so it sits above
						// the patrol or follow states on the stack.
						aientity2.PushStateBasicInteract(spawnPoint.m_SpawnInteraction, false, true, MoveType.RUN, null, null, true);
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Does not instantiate anyone: it creates the squad and, when the ground raycast hits,
	/// registers a FakeEnemySquad 0.1 above the ground. The squad id is returned either way, and -1
	/// only when there is no spawn point.
	/// </summary>
	public int SpawnPatrolSquadFixedSize(GroupID groupID, int memberCount, float progression, Transform spawnPoint, List<uint> patrolAreaIDs, Compound _compoundOwner, bool _ForceSpawnOnceAtStart)
	{
		if (spawnPoint == null)
		{
			return -1;
		}
		int num = SquadManager.Get().CreateNewSquad(groupID, false, _compoundOwner, false);
		Vector3 pos = spawnPoint.position;
		Ray ray = new Ray(pos + Vector3.up * 300f, Vector3.down);
		RaycastHit raycastHit;
		int layerMask = 1 << LayerMaskSafe.NameToLayer("Ground");
		if (Physics.Raycast(ray, out raycastHit, 600f, layerMask))
		{
			pos = raycastHit.point;
			pos += Vector3.up * 0.1f;
			FakeCivManager.Get().AddEnemySquad(new FakeEnemySquad(patrolAreaIDs, num, pos, spawnPoint, null, groupID, progression, memberCount, _compoundOwner, _ForceSpawnOnceAtStart));
		}
		return num;
	}

	/// <summary>
	/// Gives the leader debug importance 2 and a patrol graph that starts at the spawn point's
	/// GraphNode, then passes both the leader and that graph back to the caller.
	/// </summary>
	private void InitSquadBoss(SpawnData spawnPoint, List<uint> patrolAreaIDs, ref AIEntity boss, out StatePatrolGraph spg, AIEntity ai)
	{
		ai.m_DebugImportance = 2;
		ai.m_Stack.Push(spg = new StatePatrolGraph(ai.transform, null, spawnPoint.GetComponent<GraphNode>(), true, false, false), null);
		boss = ai;
	}

	/// <summary>
	/// Followers get debug importance 3 and follow the leader's transform at the given offset.
	/// </summary>
	public static void InitSquadFollower(AIEntity boss, StatePatrolGraph spg, Vector3 offset, AIEntity ai)
	{
		ai.m_DebugImportance = 3;
		ai.m_Stack.Push(new SquadMemberState(ai.transform), null);
		ai.m_Stack.Push(new FollowState(ai.transform, boss.transform, offset, false, true), null);
	}

	/// <summary>
	/// Returns the first VIP definition with the id, or logs and returns null.
	/// </summary>
	private SpawnManager_VIPEntry GetVIPEntry(int id)
	{
		for (int i = 0; i < this.m_VIPDefinitions.Count; i++)
		{
			if (this.m_VIPDefinitions[i].m_UID == id)
			{
				return this.m_VIPDefinitions[i];
			}
		}
		Debug.LogError("Trying to find VIP enemy entry with non valid id: " + id);
		return null;
	}

	/// <summary>
	/// A failed floor search is only logged, and the entity still spawns at the unadjusted
	/// position. Network spawning and the IRespawnable callbacks run before the name and AIEntity
	/// setup.
	/// </summary>
	public AIEntity SpawnEntityFromPrefab(Transform _prefab, List<uint> patrolAreaIDs, int newSquadID, Vector3 pos, bool forceNewEntity = false)
	{
		if (!AIEntity.GetFloorPos(ref pos))
		{
			Debug.LogError("failed to find floor near spawn pos " + pos);
		}
		Transform transform = (UnityEngine.Object.Instantiate(_prefab.gameObject, pos, Quaternion.identity) as GameObject).transform;
		if (transform == null)
		{
			Debug.LogError("Failed to spawn enetity: " + _prefab);
			return null;
		}
		SrNetworkManager.Spawn(transform.gameObject);
		IRespawnable[] respawnables = transform.gameObject.GetInterfaces<IRespawnable>();
		foreach (IRespawnable respawnable in respawnables)
		{
			respawnable.Respawned(false);
		}
		UID component = transform.GetComponent<UID>();
		component.UpdateInputActions();
		component.SetPrefab(_prefab.gameObject);
		// Names longer than 16 characters are cut to 15; then the global count and squad id are
		// appended, e.g. "Guard(Clone)" becomes "Guard(Clone)42_7".
		if (transform.name.Length > 16)
		{
			transform.name = transform.name.Substring(0, 15);
		}
		transform.name = transform.name + string.Empty + SpawnManager.m_TotalSpawned + "_" + newSquadID;
		SpawnManager.m_TotalSpawned++;
		AIEntity component2 = transform.GetComponent<AIEntity>();
		if (component2 == null)
		{
			Debug.LogError("Spawned entity does not have an AIEntity: " + _prefab);
			return null;
		}
		// A null patrol list is accepted silently; only an empty, non-null one is logged.
		if (patrolAreaIDs != null && patrolAreaIDs.Count == 0)
		{
			Debug.LogError(component2.name + " error spawning at " + pos, component2.gameObject);
		}
		component2.m_PatrolAreaIDs = patrolAreaIDs;
		component2.SetWalk();
		component2.m_SquadID = newSquadID;
		SquadManager.Get().AddSquadMember(newSquadID, component2.m_UID);
		component2.m_SpawnDistrict = TileMap.Get().GetDistrict(pos);
		component2.m_StartPos = pos;
		Items component3 = transform.GetComponent<Items>();
		if (component3 != null)
		{
			component3.DoPistolCheck();
		}
		return component2;
	}

	/// <summary>
	/// Returns null on multiplayer clients, so only the server or a single-player game creates
	/// entities. The network fields and prefab are set before SrNetworkManager.Spawn, and flying
	/// drones start 3 units higher.
	/// </summary>
	private AIEntity SpawnEntity(SpawnManager_EnemyEntry entry, List<uint> patrolAreaIDs, int newSquadID, Vector3 pos, bool forceNewEntity = false, int spawnCount = 0)
	{
		if (Manager.GetNetworkManager().IsMultiplayerActive() && !Manager.GetNetworkManager().IsMultiplayerServer())
		{
			return null;
		}
		if (!AIEntity.GetFloorPosRayCast(ref pos, 1f, 5f))
		{
			Debug.LogError("failed to find floor near spawn pos " + pos);
		}
		VelleZo.DrawSphereP(pos, 0.1f, Color.cyan, DebugLineType.SpawnManager, 50f);
		if (entry.m_Prefab.GetComponent<FlyingDroneAI>() != null)
		{
			pos += Vector3.up * 3f;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(entry.m_Prefab.gameObject, pos, Quaternion.identity) as GameObject;
		if (gameObject == null)
		{
			Debug.LogError("Failed to spawn enetity: " + entry.m_EnemyName);
			VelleZo.LogErrorSQL("TrashMan.spawn  Failed to spawn " + entry.m_EnemyName + " prefab " + entry.m_Prefab.name, null);
			return null;
		}
		AIEntity component = gameObject.GetComponent<AIEntity>();
		component.m_SquadID = newSquadID;
		component.m_PatrolAreaIDs = patrolAreaIDs;
		component.Networkm_EnemyDataID = entry.m_UID;
		component.Networkm_SpawnCount = spawnCount;
		component.m_UID.SetPrefab(entry.m_Prefab.gameObject);
		SrNetworkManager.Spawn(gameObject);
		// Only the server sets a two-second float spawn delay.
		if (NetworkServer.active)
		{
			component.m_FloatSpawnDelay = 2f;
		}
		Transform transform = component.transform;
		transform.name = transform.name + string.Empty + component.GetComponent<NetworkIdentity>();
		component.InitSpawnedEntity(component.m_EnemyDataID, component.m_PatrolAreaIDs, component.m_SquadID);
		return component;
	}

	/// <summary>
	/// Removal is requested with a 0.1 delay rather than done at once.
	/// </summary>
	public void DeSpawn(AIEntity aie)
	{
		aie.RequestDespawn(0.1f);
	}

	private void Update()
	{
	}

	/// <summary>
	/// Only considers entries whose prefab has a VIP component; Random.Range with int bounds
	/// excludes the upper bound, so at least one such entry must exist.
	/// </summary>
	public int GetRandomVipId()
	{
		SpawnManager_VIPEntry[] array = (from x in this.m_VIPDefinitions
		where x.m_Prefab.GetComponent<VIP>() != null
		select x).ToArray<SpawnManager_VIPEntry>();
		return array[UnityEngine.Random.Range(0, array.Length)].m_UID;
	}

	public void DebugSpawnRandomVipAtMouse()
	{
		Vector3 p;
		if (Manager.GetInputControl().GetGroundPointUnderMouse(out p))
		{
			// Squad -1 makes SpawnVIP create a new Civs squad.
			this.SpawnVIP(this.GetRandomVipId(), p, VIPType.BribeTarget, -1);
		}
	}

	public AIEntity SpawnSelectedAtMouse()
	{
		Vector3 p;
		if (Manager.GetInputControl().GetGroundPointUnderMouse(out p))
		{
			return this.SpawnSelectedPrefab(p);
		}
		return null;
	}

	private AIEntity SpawnSelectedPrefab(Vector3 spawnPoint)
	{
		return null;
	}

	/// <summary>
	/// Resolves the location to its spawn position and forwards to the position overload.
	/// </summary>
	public AIEntity SpawnVIP(int id, Location loc, VIPType _type, int _squadID = -1)
	{
		return this.SpawnVIP(id, loc.GetSpawnPosition(), _type, _squadID);
	}

	/// <summary>
	/// Snaps to the ground, then to the nearest navmesh point within 10 units, then to the ground
	/// again; each step keeps the previous position if it fails.
	/// </summary>
	public AIEntity SpawnVIP(int id, Vector3 pos, VIPType _type, int _squadID = -1)
	{
		Vector3 vector = pos;
		if (SrUtils.GetMaxGroundPoint(ref vector))
		{
			pos = vector;
		}
		NavMeshHit navMeshHit;
		if (NavMesh.SamplePosition(pos, out navMeshHit, 10f, 65535))
		{
			pos = navMeshHit.position;
			if (!SrUtils.GetMaxGroundPoint(ref pos))
			{
				Debug.LogWarning("VIP spawning didnt find the ground");
			}
		}
		SpawnManager_VIPEntry vipentry = this.GetVIPEntry(id);
		if (vipentry == null)
		{
			VelleZo.LogErrorSQL(string.Concat(new object[]
			{
				"SpawnVIP: null VIP spawned from id  ",
				id,
				" _type",
				_type,
				" squad ",
				_squadID
			}), null);
			return null;
		}
		// The VIP's patrol area is the single tile containing its final position.
		List<uint> list = new List<uint>();
		list.Add((uint)TileMap.Get().GetTileID(pos));
		int num = _squadID;
		if (num < 0)
		{
			num = SquadManager.Get().CreateNewSquad(GroupID.Civs, false, null, false);
		}
		AIEntity aientity = this.SpawnEntity(vipentry, list, num, pos, false, 0);
		if (aientity == null)
		{
			VelleZo.LogErrorSQL(string.Concat(new object[]
			{
				"SpawnVIP: SpawnEntity returned null  ",
				id,
				" _type",
				_type,
				" squad ",
				_squadID
			}), null);
			return null;
		}
		if (aientity.GetItems())
		{
			aientity.GetItems().DoPistolCheck();
		}
		aientity.SetPatroling();
		VIP vip = aientity.GetComponent<VIP>();
		// A VIP component that is missing is added with the entry's tracker sprite; the id and
		// type are set in both cases.
		if (vip == null)
		{
			Debug.LogError("Entity does not have a VIP component: " + aientity.name);
			vip = aientity.gameObject.NotifyAddComponent<VIP>(false, false);
			vip.TrackerSprite = vipentry.TrackerIconSprite;
		}
		vip.m_ID = id;
		vip.Networkm_VIPType = _type;
		return aientity;
	}
}
