/*
 * Keeps one Faction record per GroupID and tracks, for each victim faction, which individuals it
 * wants, how guilty they are, where and when they were last seen and how much suspicion remains.
 * UpdateWanted creates or refreshes entries in a faction's m_Wanted dictionary and its
 * m_WantedValues list, and these two must hold the same entries keyed by the perpetrator's ID.
 * RemovePerp, Update and the death helpers remove entries from both collections. Update decays
 * guilt and suspicion every frame and drops entries whose suspicion runs out. RegisterEvent
 * records kills and shots between factions, and the relationship queries compare each faction's
 * m_Like values against 0 and m_AllyThreshold.
 */
using UnityEngine;
using System.Collections.Generic;

public class FactionManager : MonoBehaviour
{
	/// <summary>
	/// Upper bound for a wanted entry's m_SuspicionFade whenever UpdateWanted raises it.
	/// </summary>
	private const float MAX_SUSPICION = 140f;

	/// <summary>
	/// Seconds since an entry was last seen before Update starts draining its suspicion.
	/// </summary>
	private const float TIME_BEFORE_SUSPICION_FADES = 5.5f;

	/// <summary>
	/// Base drain in suspicion per second, which applies alone only when none of the multipliers
	/// below apply; each multiplier whose condition holds compounds onto it.
	/// </summary>
	private const float SUSPICION_TO_DRAIN_PER_SEC = 3.75f;

	private const float IF_NOT_TRESSPASSING_DRAIN_MULTIPLIER = 1.32f;

	private const float IF_NOT_IN_DANGER_DRAIN_MULTIPLIER = 1.32f;

	private const float IF_WEAPON_NOT_OUT_DRAIN_MULTIPLIER = 1.32f;

	private const float IF_NEAR_RELAY_BEACON_DRAIN_MULTIPLIER = 2f;

	/// <summary>
	/// Gates the m_Like changes in RegisterEvent; while false, only the kill and shot counters
	/// change.
	/// </summary>
	private bool m_AllowFactionRelationshiptsToChange;

	/// <summary>
	/// Indexed by (int)GroupID; Awake and Reset fill all 22 slots.
	/// </summary>
	public Faction[] m_Factions;

	/// <summary>
	/// UIDs marked by PrepareDestroyWantedOnDeath; UpdateWanted ignores them until
	/// DestroyWantedOnDeath unmarks them. Only the keys matter.
	/// </summary>
	private Dictionary<UID, int> m_PrepRemove;

	/// <summary>
	/// Minimum m_Like for IsAlly; GetRelationship needs a value strictly above it.
	/// </summary>
	public static float m_AllyThreshold = 100f;

	public static FactionManager m_Inst;

	private List<uint> m_Remove;
	
	public static FactionManager Get()
	{
		return m_Inst;
	}

	/// <summary>
	/// An ID at or past the array length logs an error and falls back to faction 0 instead of
	/// throwing.
	/// </summary>
	public static Faction GetFaction(GroupID factionID)
	{
		if ((int)factionID >= m_Inst.m_Factions.Length)
		{
			VelleZo.LogErrorSQL(" faction manager index out of range " + factionID, null);
			return m_Inst.m_Factions[0];
		}
		return m_Inst.m_Factions[(int)factionID];
	}

	public FactionManager()
	{
		m_Remove = new List<uint>();
		m_PrepRemove = new Dictionary<UID, int>();
	}

	/// <summary>
	/// Nothing is read from _fms; loading rebuilds every faction to its defaults through Reset.
	/// </summary>
	public void FromSave(FactionManagerSave _fms)
	{
		Reset();
	}

	[System.Serializable]
	public class FactionManagerSave
	{
		public List<FactionSave> m_Factions;
		public SaveUIDDictionary<int> m_PrepRemove;

		public FactionManagerSave(FactionManager _other)
		{
		}
		public FactionManagerSave()
		{
		}
	}

	/// <summary>
	/// Registers the singleton and builds one Faction per index 0 to 21, naming each as the GroupID
	/// name followed by the index when a GroupID has that value; an index with no GroupID keeps the
	/// Faction's default name. Masks are computed only after every slot exists.
	/// </summary>
	private void Awake()
	{
		m_Inst = this;
		m_Factions = new Faction[22];
		for (int i = 0; i < 22; i++)
		{
			m_Factions[i] = new Faction((GroupID)i);
			foreach (GroupID item in System.Enum.GetValues(typeof(GroupID)))
			{
				if (i == (int)item)
				{
					m_Factions[i].m_Name = string.Empty + item + " " + i;
				}
			}
		}
		for (int i = 0; i < m_Factions.Length; i++)
		{
			m_Factions[i].UpdateMasks();
		}
		// Reset runs again on the last pass of each save reset; see OnReset.
		SaveGame.OnReset += OnReset;
	}

	private void OnReset(int _pass, bool _lastPass)
	{
		if (_lastPass)
		{
			Reset();
		}
	}

	private void Start()
	{
	}

	/// <summary>
	/// Bit n of the mask stands for GroupID n, as the self check in GetAllEnemiesNearby shows.
	/// </summary>
	public int GetEnemiesMask(GroupID _perp)
	{
		return m_Factions[(int)_perp].m_Enemies;
	}

	public int GetAlliesMask(GroupID _perp)
	{
		return m_Factions[(int)_perp].m_Allies;
	}

	/// <summary>
	/// Returns null when the victim faction has no entry for this perpetrator.
	/// </summary>
	public WantedInfo GetMyWanted(UID _perp, GroupID _victim)
	{
		int id = ((int)_victim);
		WantedInfo wantedInfo;
		if(m_Factions[id].m_Wanted.TryGetValue(_perp.GetID(), out wantedInfo))
			return wantedInfo;
		
		return null;
	}

	/// <summary>
	/// Marks the perpetrator so that later UpdateWanted calls are ignored, then clears its entry
	/// from every faction; a second call while it is marked does nothing.
	/// </summary>
	public void PrepareDestroyWantedOnDeath(UID _perp)
	{
		if (m_PrepRemove.ContainsKey(_perp))
		{
			return;
		}
		m_PrepRemove[_perp] = 1;
		RemovePerp(_perp);
	}

	/// <summary>
	/// Lifts the mark set by PrepareDestroyWantedOnDeath and clears the perpetrator from all
	/// factions; it works whether or not the UID was marked.
	/// </summary>
	public void DestroyWantedOnDeath(UID _perp)
	{
		if (m_PrepRemove.ContainsKey(_perp))
		{
			m_PrepRemove.Remove(_perp);
		}
		RemovePerp(_perp);
	}

	/// <summary>
	/// Removes the entry from the dictionary and swap-removes it from the list: the last element
	/// overwrites the match and the tail is dropped. This keeps removal constant time but changes
	/// the list order. The inner search stops at the first match because UpdateWanted only adds an
	/// entry when the dictionary lacks the ID.
	/// </summary>
	public void RemovePerp(UID _perp)
	{
		for (int i = 0; i < 22; i++)
		{
			if (m_Factions[i] != null && m_Factions[i].m_Wanted.ContainsKey(_perp.GetID()))
			{
				m_Factions[i].m_Wanted.Remove(_perp.GetID());
				for (int ki = 0; ki < m_Factions[i].m_WantedValues.Count; ki++)
				{
					if (m_Factions[i].m_WantedValues[ki].m_UIDID == _perp.GetID())
					{
						m_Factions[i].m_WantedValues[ki] = m_Factions[i].m_WantedValues[m_Factions[i].m_WantedValues.Count - 1];
						m_Factions[i].m_WantedValues.RemoveAt(m_Factions[i].m_WantedValues.Count - 1);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Touches only last-seen data; wanted entries stay.
	/// </summary>
	public void RemovePerpFromLastSeen(uint id)
	{
		for (int i = 0; i < 22; i++)
		{
			if (m_Factions[i] != null && m_Factions[i].m_LastSeenInfo != null)
			{
				m_Factions[i].m_LastSeenInfo.Remove(id);
			}
		}
	}

	/// <summary>
	/// Each guard below returns before any state changes: for despawned or despawning entities,
	/// perpetrators marked for removal, victims of the perpetrator's own group or Unknown,
	/// projectiles, and UIDs without an AIEntity.
	/// </summary>
	public void UpdateWanted(UID _perp, GroupID _victim, Vector3 _pos, float _crime, float _idKnown, bool _canCreate = true)
	{
		AIEntity aIEntity = _perp.transform.GetComponent<AIEntity>();
		if (((bool)aIEntity && (((aIEntity.m_Flags & EntityFlags.Despawned) != 0) || ((aIEntity.m_Flags & EntityFlags.DelayDespawnCoroutine) != 0))))
			return;

		if (_perp != null)
		{
			GroupID perpGroup = _perp.m_Group;
			GroupID victim = _victim;
			// Logs when the pair is Police and Corporate in either order; the update still
			// proceeds.
			if (perpGroup == GroupID.Police || victim == GroupID.Police)
			{
				if (perpGroup == GroupID.Corporate || victim == GroupID.Corporate)
				{
					Debug.LogError("debug me ");
				}
			}
		}

		if (_perp.GetComponent<Projectile>() != null)
		{
			Debug.LogError(" projectile cant be wanted" + _perp);
		}

		if (m_PrepRemove.ContainsKey(_perp))
		{
			return;
		}
		if (_perp.m_Group == _victim || _victim == GroupID.Unknown)
		{
			return;
		}
		if (_perp.GetComponent<Projectile>() != null)
		{
			return;
		}
		if (aIEntity == null)
		{
			return;
		}


		int wantedKey = (int)_victim;
		WantedInfo wantedInfo;
		// A new entry goes into both the dictionary and the list so that the two stay in step.
		if (!m_Factions[wantedKey].m_Wanted.TryGetValue(_perp.GetID(), out wantedInfo))
		{
			wantedInfo = new WantedInfo();
			wantedInfo.m_UID = _perp;
			wantedInfo.m_UIDID = _perp.GetID();
			m_Factions[wantedKey].m_Wanted[_perp.GetID()] = wantedInfo;
			m_Factions[wantedKey].m_WantedValues.Add(wantedInfo);
		}
		// Guilt accumulates across reports, and Update drains it back toward zero.
		wantedInfo.m_Guilt += _crime;
		wantedInfo.m_LastSeenPosition = _pos;
		wantedInfo.m_WhenSeen = Time.timeSinceLevelLoad;
		wantedInfo.m_DebugName = _perp.name;
		if (aIEntity != null)
		{
			// An identification level of 1 or more raises the entity's wanted level on every such
			// report.
			if (_idKnown >= 1f)
			{
				aIEntity.AddWantedLevel();
			}
			// Suspicion only rises here and is capped. For example, an existing 50 with entity
			// suspicion 200 becomes 140, and an existing 80 with suspicion 30 stays 80.
			wantedInfo.m_SuspicionFade = Mathf.Min(MAX_SUSPICION, Mathf.Max(aIEntity.GetSuspicion(GroupID.None), wantedInfo.m_SuspicionFade));
		}
		else
		{
			wantedInfo.m_SuspicionFade = Mathf.Min(MAX_SUSPICION, Mathf.Max(100f * _idKnown, wantedInfo.m_SuspicionFade));
		}
	}

	/// <summary>
	/// Checks only the wanted lists of Corporate, Russian, Eternals and Police.
	/// </summary>
	public bool IsWanted(UID _uid)
	{
		return IsWanted(_uid, GroupID.Corporate) || IsWanted(_uid, GroupID.Russian) || IsWanted(_uid, GroupID.Eternals) || IsWanted(_uid, GroupID.Police);
	}

	public bool IsWanted(UID _uid, GroupID _wantedBy)
	{
		// A faction never wants members of its own group.
		if (_uid.m_Group == _wantedBy)
		{
			return false;
		}
		WantedInfo wanted = null;
		return m_Factions[(int)_wantedBy].m_Wanted.TryGetValue(_uid.GetID(), out wanted);
	}

	/// <summary>
	/// Picks the entry with the smallest age below _max, where age is measured since m_WhenSeen.
	/// For example, _max 10 with ages 4 and 7 picks the 4-second entry. On a hit it writes that
	/// entry's position and age to the refs and returns true; otherwise the refs are left
	/// untouched.
	/// </summary>
	public bool GetMostRecentlySeenWanted(GroupID _faction, ref Vector3 _pos, ref float _time, float _max)
	{
		float max = _max;
		WantedInfo ni = null;
		var count = m_Factions[(int)_faction].m_WantedValues.Count;
		for (int i = 0; i < count; i++)
		{
			WantedInfo wantedInfo = m_Factions[(int)_faction].m_WantedValues[i];
			float time = Time.timeSinceLevelLoad - wantedInfo.m_WhenSeen;

			if (time < max)
			{
				max = time;
				ni = wantedInfo;
			}
		}
		if (ni != null)
		{
			_pos = ni.m_LastSeenPosition;
			_time = Time.timeSinceLevelLoad - ni.m_WhenSeen;
			return true;
		}
		return false;
	}

	/// <summary>
	/// _pos is both the search origin and the output. Each entry scores its distance plus 2 per
	/// second of age and must score below _max. An entry 10 units away seen 3 s ago scores 16 and
	/// beats one 4 units away seen 8 s ago, which scores 20.
	/// </summary>
	public bool GetNearestWanted(GroupID _faction, ref Vector3 _pos, ref float _time, float _max)
	{
		int faction = (int)_faction;
		float distance = _max;
		WantedInfo ni = null;

		var count = m_Factions[(int)_faction].m_WantedValues.Count;
		for (int i = 0; i < count; i++)
		{
			WantedInfo wantedInfo = m_Factions[(int)_faction].m_WantedValues[i];
			float thedistance = (wantedInfo.m_LastSeenPosition - _pos).magnitude;
			float time = Time.timeSinceLevelLoad - wantedInfo.m_WhenSeen;

			thedistance += 2f * time;

			if (thedistance < distance)
			{
				distance = thedistance;
				ni = wantedInfo;
			}
		}

		if (ni != null)
		{
			_pos = ni.m_LastSeenPosition;
			_time = Time.timeSinceLevelLoad - ni.m_WhenSeen;
			return true;
		}

		return false;
	}
	

	/// <summary>
	/// Only KILL and SHOOT change state; any other event does nothing. Counters are kept on both
	/// sides: the perpetrator's relationship to the victim's group and the victim's relationship to
	/// the perpetrator's group. Both factions' masks are then recomputed. Events within one group
	/// are ignored.
	/// </summary>
	public void RegisterEvent(Vector3 _pos, UID _perp, UID _victim, FactionEvent _event)
	{
		int victim = (int)_victim.m_Group;
		FactionEvent fe = _event;
		switch (fe)
		{
		case FactionEvent.KILL:
			{
				if (_perp.m_Group == _victim.m_Group)
				{
					return;
				}
				m_Factions[(int)_perp.m_Group].m_Relationships[victim].m_KilledThem = m_Factions[(int)_perp.m_Group].m_Relationships[victim].m_KilledThem + 1;
				m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_KilledBy = m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_KilledBy + 1;
				if (m_AllowFactionRelationshiptsToChange)
				{
					// A kill lowers the victim's liking of the attacker's group by 1, and a shot,
					// below, lowers it by 0.1.
					m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_Like = m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_Like - 1f;
				}
				m_Factions[victim].UpdateMasks();
				m_Factions[(int)_perp.m_Group].UpdateMasks();
				break;
			}
		case FactionEvent.SHOOT:
			{
				if (_perp.m_Group == _victim.m_Group)
				{
					return;
				}
				m_Factions[(int)_perp.m_Group].m_Relationships[victim].m_ShotThem = m_Factions[(int)_perp.m_Group].m_Relationships[victim].m_ShotThem + 1;
				m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_ShotBy = m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_ShotBy + 1;
				if (m_AllowFactionRelationshiptsToChange)
				{
					m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_Like = m_Factions[victim].m_Relationships[(int)_perp.m_Group].m_Like - 0.1f;
				}
				m_Factions[victim].UpdateMasks();
				m_Factions[(int)_perp.m_Group].UpdateMasks();
				break;
			}
		}
	}

	public float GetWantedValue(GroupID _myGroup, UID _target)
	{
		WantedInfo wantedInfo;
		if (m_Factions[(int)_myGroup].m_Wanted.TryGetValue(_target.GetID(), out wantedInfo))
		{
			return wantedInfo.m_Guilt;
		}
		return 0f;
	}

	/// <summary>
	/// Every entry with a UID is tagged as coming from the wanted list, even if it is filtered out.
	/// Only UIDs with an AIEntity, no arrest group and m_IgnoreMe false are returned.
	/// </summary>
	public List<UID> GetWanted(GroupID _group, bool filterNearByForSuspicious)
	{
		List<UID> r = new List<UID>();

		var count = m_Factions[(int)_group].m_WantedValues.Count;

		for(int i=0;i<count;i++)
		{
			WantedInfo wantedInfo = m_Factions[(int)_group].m_WantedValues[i];

			if (wantedInfo.m_UID == null)
			{
				Debug.LogError(" null UID in m_Factions[" + (int)_group + "].m_Wanted " + " uidID " + wantedInfo.m_UIDID);
				continue;
			}
			wantedInfo.m_UID.m_WhereTargetCameFrom = WhereTargetCameFrom.Wanted;
			AIEntity aie = wantedInfo.m_UID.GetComponent<AIEntity>();
			if (aie != null && aie.m_ArrestGroup == null && !wantedInfo.m_UID.m_IgnoreMe)
			{
				r.Add(wantedInfo.m_UID);
			}
		}
		return r;
	}

	/// <summary>
	/// Returns GetWanted's list for the group. The enemy mask is used only to log when the group is
	/// flagged as its own enemy; for example, group 3 tests bit 8.
	/// </summary>
	public List<UID> GetAllEnemiesNearby(Vector3 _pos, GroupID _group, float _distance, bool filterNearByForSuspicious)
	{
		int ii = GetEnemiesMask(_group);
		if ((ii & 1 << (int)_group) != 0)
		{
			Debug.LogError(" My own group is an enemy of my faction " + _group);
		}
		List<UID> r = GetWanted(_group, filterNearByForSuspicious);
		return r;
	}

	public bool IsEnemy(GroupID _me, GroupID _enemy)
	{
		if (_me == _enemy)
		{
			return false;
		}
		// Enemy means m_Like below zero, read from _me's side of the relationship only.
		bool isEnemy = m_Factions[(int)_me].m_Relationships[(int)_enemy].m_Like < 0f;
		if (isEnemy && _me != GroupID.Resistance && _enemy != GroupID.Resistance)
		{
			if (_me == GroupID.Police || _enemy == GroupID.Police)
			{
				if (_me == GroupID.Corporate || _enemy == GroupID.Corporate)
				{
					Debug.LogError(" IsEnemy " + _me + " other " + _enemy);
				}
			}
		}

		return isEnemy;
	}

	public bool IsAlly(GroupID _me, GroupID _other, Battle _myBattle = null)
	{
		if (_me == _other)
		{
			return true;
		}
		// Ally means m_Like at or above m_AllyThreshold, read from _me's side.
		bool isAlly = m_Factions[(int)_me].m_Relationships[(int)_other].m_Like >= m_AllyThreshold;
		if (!isAlly && _me != GroupID.Resistance && _other != GroupID.Resistance)
		{
			if (_me == GroupID.Police || _other == GroupID.Police)
			{
				if (_me == GroupID.Corporate || _other == GroupID.Corporate)
				{
					Debug.LogError(" !IsAlly " + _me + " other " + _other);
				}
			}
		}
		return isAlly;
	}

	/// <summary>
	/// A value above m_AllyThreshold is Ally, below 0 is Enemies, and anything else is Neutral;
	/// with the default threshold of 100, a like of exactly 100 is Neutral.
	/// </summary>
	public RelationshipType GetRelationship(GroupID _me, GroupID _other)
	{
		if (_me == _other)
		{
			return RelationshipType.Ally;
		}
		float like = m_Factions[(int)_me].m_Relationships[(int)_other].m_Like;
		if (like > m_AllyThreshold)
		{
			return RelationshipType.Ally;
		}
		if (like < 0f)
		{
			return RelationshipType.Enemies;
		}
		return RelationshipType.Neutral;
	}

	/// <summary>
	/// Each frame, for each faction, this refreshes last-seen data, walks the wanted list
	/// backwards, decays guilt and suspicion, swap-removes broken or expired entries while queuing
	/// their IDs, and then drops those IDs from the dictionary. Walking backwards makes
	/// swap-removal safe, because the element moved into slot j comes from a higher index that has
	/// already been visited.
	/// </summary>
	private void Update()
	{
		if (!Manager.GameActive)
		{
			return;
		}
		float testTime = AIWorld.Get().m_RememberLastSeenPositionTime;
		for (int i = 0; i < m_Factions.Length; i++)
		{
			if(m_Factions[i] == null)
			{
				VelleZo.LogErrorSQL("FactionManager Update() has null m_Factions[fac]" + i, null);
				continue;
			}
			if(m_Factions[i].m_LastSeenInfo == null)
			{
				VelleZo.LogErrorSQL("FactionManager Update() has null m_LastSeenInfo" + i, null);
				continue;
			}
			m_Factions[i].m_LastSeenInfo.Update(testTime);
			m_Remove.Clear();// save on creating new instances
			for (int j = m_Factions[i].m_WantedValues.Count - 1; j >= 0; j--)
			{
				WantedInfo wantedInfo = m_Factions[i].m_WantedValues[j];
				if (wantedInfo == null)
				{
					VelleZo.LogErrorSQL("FactionManager Value has null m_LastSeenInfo" + i + " i " + j, null);
					continue;
				}
				if (wantedInfo.m_UID == null)
				{
					Debug.LogError("BB null UID in m_Factions[" + i + "].m_Wanted " + wantedInfo.m_DebugName + " uidID " + wantedInfo.m_UIDID);
					// An entry whose UID is gone is removed without any decay.
					m_Remove.Add(wantedInfo.m_UIDID);
					m_Factions[i].m_WantedValues[j] = m_Factions[i].m_WantedValues[m_Factions[i].m_WantedValues.Count - 1];
					m_Factions[i].m_WantedValues.RemoveAt(m_Factions[i].m_WantedValues.Count - 1);
					continue;
				}
				AIEntity aiEntity = wantedInfo.m_UID.transform.GetComponent<AIEntity>();
				if (aiEntity == null)
				{
					VelleZo.LogErrorSQL("FactionManager null aie" + wantedInfo.m_UID + " i " + j + " debug name " + wantedInfo.m_DebugName, null);
					m_Remove.Add(wantedInfo.m_UIDID);
					m_Factions[i].m_WantedValues[j] = m_Factions[i].m_WantedValues[m_Factions[i].m_WantedValues.Count - 1];
					m_Factions[i].m_WantedValues.RemoveAt(m_Factions[i].m_WantedValues.Count - 1);
					continue;
				}
				// Guilt drains by 1 per minute while the entity is not trespassing; a guilt of 2
				// reaches 0 after two minutes.
				if (aiEntity == null || !aiEntity.IsTrespassing())
				{
					wantedInfo.m_Guilt -= Time.deltaTime / 60f;
					if (wantedInfo.m_Guilt < 0f)
					{
						wantedInfo.m_Guilt = 0f;
					}
				}
				float timePassed = Time.timeSinceLevelLoad - wantedInfo.m_WhenSeen;
				if (DebugOptions.ms_DebugEnabled)
					VelleZo.ScreenLog("FM:" + m_Factions[i].m_Group, "seen " + aiEntity.name + " when " + timePassed + " sus " + wantedInfo.m_SuspicionFade);
				// Example: not trespassing, safe, unarmed, near relay -> 3.75 * 1.32^3 * 2 ≈ 17.25
				// per second.
				if (timePassed > TIME_BEFORE_SUSPICION_FADES)
				{
					float drainSpeed = SUSPICION_TO_DRAIN_PER_SEC;
					if (!aiEntity.IsTrespassing())
					{
						drainSpeed *= IF_NOT_TRESSPASSING_DRAIN_MULTIPLIER;
					}
					if (!aiEntity.IsInDanger)
					{
						drainSpeed *= IF_NOT_IN_DANGER_DRAIN_MULTIPLIER;
					}
					if (!aiEntity.HasWeaponOut())
					{
						drainSpeed *= IF_WEAPON_NOT_OUT_DRAIN_MULTIPLIER;
					}
					if (aiEntity is AgentAI && ((AgentAI)aiEntity).IsInRangeOfRelay())
					{
						drainSpeed *= IF_NEAR_RELAY_BEACON_DRAIN_MULTIPLIER;
					}
					// Starting from the 140 cap, the base rate empties suspicion in about 37
					// seconds and the fully multiplied rate in about 8.
					wantedInfo.m_SuspicionFade -= Time.deltaTime * drainSpeed;
					if (wantedInfo.m_SuspicionFade < 0f)
					{
						wantedInfo.m_SuspicionFade = 0f;
						// The ID is queued because the dictionary is cleaned after the loop; the
						// debug block below still reads this entry.
						m_Remove.Add(wantedInfo.m_UIDID);
						m_Factions[i].m_WantedValues[j] = m_Factions[i].m_WantedValues[m_Factions[i].m_WantedValues.Count - 1];
						m_Factions[i].m_WantedValues.RemoveAt(m_Factions[i].m_WantedValues.Count - 1);
					}
				}
				if (DebugOptions.ms_DebugEnabled)
				{
					DEBUG_text.SetText(wantedInfo.m_UID.transform, " wanted guilt " + wantedInfo.m_Guilt,false);
					VelleZo.DrawCircle(wantedInfo.m_LastSeenPosition, timePassed + 0.3f, Color.red, DebugLineType.Faction);
					VelleZo.DrawCircle(wantedInfo.m_LastSeenPosition, wantedInfo.m_SuspicionFade * 0.2f, Color.green, DebugLineType.Faction);
					VelleZo.DrawLine(wantedInfo.m_LastSeenPosition, wantedInfo.m_UID.transform.position, Color.yellow, DebugLineType.Faction);
				}
			}

			// Applies the queued dictionary removals so that m_Wanted matches m_WantedValues
			// again.
			for (int ri = 0; ri < m_Remove.Count; ri++)
			{
				m_Factions[i].m_Wanted.Remove(m_Remove[ri]);
			}

			// If the counts still differ, the dictionary is rebuilt from the list, which counts as
			// the source of truth.
			if (m_Factions[i].m_Wanted.Count != m_Factions[i].m_WantedValues.Count)
			{
				VelleZo.LogErrorSQL(" faction " + i + " has non matching wanted lists m_Wanted: " + m_Factions[i].m_Wanted.Count + " m_WantedValue " + m_Factions[i].m_WantedValues.Count, null);
				m_Factions[i].m_Wanted.Clear();
				foreach (WantedInfo wantedInfo in m_Factions[i].m_WantedValues)
				{
					m_Factions[i].m_Wanted.Add(wantedInfo.m_UIDID, wantedInfo);
				}
			}
		}
	}

	/// <summary>
	/// Empties and detaches the old factions' collections, then builds 22 fresh factions with the
	/// same naming as Awake, calling UpdateMasks on each slot as it is created.
	/// </summary>
	private void Reset()
	{
		for (int i = 0; i < m_Factions.Length; i++)
		{
			m_Factions[i].m_WantedValues.Clear();
			m_Factions[i].m_WantedValues = null;
			m_Factions[i].m_Relationships = null;
			m_Factions[i].m_LastSeenInfo.m_LastSeenInfoDic.Clear();
			m_Factions[i].m_LastSeenInfo.m_LastSeenInfoList.Clear();
			m_Factions[i].m_LastSeenInfo = null;
			m_Factions[i].m_Wanted.Clear();
		}
		m_Factions = new Faction[22];
		for (int i = 0; i < 22; i++)
		{
			m_Factions[i] = new Faction((GroupID)i);
			foreach (GroupID item in System.Enum.GetValues(typeof(GroupID)))
			{
				if (i == (int)item)
				{
					m_Factions[i].m_Name = string.Empty + item + " " + i;
				}
			}
			m_Factions[i].UpdateMasks();
		}
	}

	/// <summary>
	/// Asks only the given faction, and returns null only when that slot is empty.
	/// </summary>
	public LastSeenInfo GetLastSeenInfoForID(uint ID, GroupID _from)
	{
		if (m_Factions[(int)_from] != null)
		{
			return m_Factions[(int)_from].m_LastSeenInfo.GetLastSeenInfoForID(ID);
		}
		return null;
	}

	/// <summary>
	/// Returns the record with the latest m_LastSeenTime across all factions, or null if no faction
	/// has one. A null result from one faction never replaces a record already found.
	/// </summary>
	public LastSeenInfo GetLastSeenInfoForID(uint ID)
	{
		LastSeenInfo lastSeenInfo = null;
		for (int i = 0; i < 22; i++)
		{

			if (m_Factions[i] != null)
			{
				LastSeenInfo lastSeenInfoFromThisFac = m_Factions[i].m_LastSeenInfo.GetLastSeenInfoForID(ID);

				if (lastSeenInfo == null || (lastSeenInfoFromThisFac != null && lastSeenInfoFromThisFac.m_LastSeenTime > lastSeenInfo.m_LastSeenTime))
				{
					lastSeenInfo = lastSeenInfoFromThisFac;
				}
			}
		}
		return lastSeenInfo;
	}

	/// <summary>
	/// Returns the latest m_WhenSeen among the factions that want the ID; -10000000 means that no
	/// faction has an entry for it.
	/// </summary>
	public float GetLastSeenTimeFromWanted(uint id)
	{
		float latestTime = -10000000f;
		for (int i = 0; i < 22; i++)
		{

			if (m_Factions[i] != null && m_Factions[i].m_Wanted.ContainsKey(id))
			{
				float time = m_Factions[i].m_Wanted[id].m_WhenSeen;
				if (time > latestTime)
				{
					latestTime = time;
				}
			}
		}
		return latestTime;
	}

	public static float GetThreatAllies(Vector3 _pos, GroupID _group)
	{
		return GetThreat(_pos, FactionManager.Get().GetAlliesMask(_group));
	}

	public static float GetThreatEnemies(Vector3 _pos, GroupID _group)
	{
		return GetThreat(_pos, FactionManager.Get().GetEnemiesMask(_group));
	}

	/// <summary>
	/// Sums GetThreat of non-dead AIEntities in the mask within 50 units, weighted by distance:
	/// full weight up to 30 units, falling linearly to 0 at 50. At 40 units the weight is 1 - (40 -
	/// 30) / 20 = 0.5; at 20 units the negative ratio clamps to 0 and the weight is 1.
	/// </summary>
	public static float GetThreat(Vector3 _pos, int _mask)
	{
		float threat = 0f;
		float minDist = 30f;
		float range = 50f;
		float dist = range - minDist;
		List<UID> allies = AIWorld.Get().FindGroup(_mask, _pos, range, null);
		float distT = 0f;
		foreach (UID u in allies)
		{
			AIEntity ai = u.GetComponent<AIEntity>();
			if (ai != null && !ai.m_Dead)
			{
				float dis = (_pos - ai.transform.position).magnitude;
				distT = 1f - Mathf.Clamp01((dis - minDist) / dist);
				threat += ai.GetThreat() * distT;
			}
		}
		return threat;
	}
}
