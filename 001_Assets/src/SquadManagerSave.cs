/*
 * Converts squad AI state into serializable forms and back. SquadSave swaps each UID reference for
 * its numeric ID and the compound for its position, and CreateSquad resolves those IDs through
 * AIWorld when a squad is rebuilt. Times are saved relative to the clock at save time, and the
 * clock is added back on load. LastSeenInfoContainer keeps one group's memory of enemy sightings
 * and answers distance and age queries over it. SquadManagerSave gathers every squad and the
 * recent requests into one object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


[System.Serializable]
public class SquadSave
{
	/// <summary>
	/// Member IDs from GetID, so the list serializes without object references.
	/// </summary>
	public List<uint> m_SquadMembers = new List<uint>();
	public List<uint>[] m_ActionProviders;
	/// <summary>
	/// Shallow copy, so the time shift below leaves the live squad's value alone; its arrays and
	/// lists are still the live squad's.
	/// </summary>
	public Squad m_Squad;
	/// <summary>
	/// Left at Vector3.zero when the squad has no compound.
	/// </summary>
	public Vector3 m_CompoundPos;


	public SquadSave(Squad _squad)
	{
		// Any exception is logged and swallowed, leaving the fields not yet filled at their
		// defaults.
		try
		{
			m_Squad = _squad.ShallowCopy();
			if (m_Squad.m_GroupID > GroupID.ScienceFaction)
			{
				Debug.LogError(" group id out of range" + m_Squad.m_GroupID);
			}

			// Stores the combat time relative to the save time so it survives a reload; CreateSquad
			// adds the current time back, e.g. 100 at save time 130 is stored as -30. Reading
			// this property while any member is in combat first resets it to Time.time.
			m_Squad.m_LastTimeSquadWasInCombat -=  Time.time;

			//The ints
			foreach (UID u  in _squad.m_SquadMembers)
				m_SquadMembers.Add(u.GetID());

			//Action providers
			m_ActionProviders = new List<uint>[_squad.m_ActionProviders.Length];
			// Index that keeps each ID list in the same slot as its source list.
			int i = 0;
			foreach (List<UID> list in _squad.m_ActionProviders)
			{
				m_ActionProviders[i] =  new List<uint>();
				foreach (UID u in list)
					m_ActionProviders[i].Add(u.GetID());
				i++;
			}

			if(_squad.m_Compound != null)
			{
				m_CompoundPos = _squad.m_Compound.transform.position;
			}
			else
			{
				m_CompoundPos = Vector3.zero;
			}
		}
		catch (System.Exception e)
		{
			Debug.LogError( " SquadManager SquadSave error " + e);
		}
	}
	/// <summary>
	/// Parameterless constructor for serializers, which create the object and then fill the public
	/// fields.
	/// </summary>
	public SquadSave()
	{
	}

	/// <summary>
	/// Rebuilds a runtime squad from the saved copy. IDs resolve only for UIDs that AIWorld already
	/// knows. Members without a UID or AIEntity are logged and dropped. The compound is not
	/// restored here.
	/// </summary>
	public Squad CreateSquad()
	{
		Squad copy = m_Squad.ShallowCopy();

		copy.m_LastTimeSquadWasInCombat += Time.time ;
		// Setting zero also makes m_IsInCombat false, so later reads of the combat time return the
		// restored value instead of Time.time.
		copy.m_MembersInCombat = 0;
		copy.m_Compound = null;

		//re-store the int and list info to the runtime info.
		foreach (uint i in m_SquadMembers)
		{
			UID u = AIWorld.Get().GetUID(i);
			if (u != null && u.GetComponent<AIEntity>() != null)
			{
				copy.m_SquadMembers.Add(u);
				Debug.Log(" Success: find uid ID " + i + " for squad " + copy.m_SquadID,
					u.gameObject );
			}
			else if (u != null)
				Debug.Log(" failed to find AIEntity comp in uid ID " + i + 
					" for squad " + copy.m_SquadID + " uid" +  u.name );
			else
				Debug.Log(" failed to find uid ID " + i + " for squad " + copy.m_SquadID);
		}

		VelleZo.Log("created squad " +  copy.m_SquadID + " members "
			+  copy.m_SquadMembers.Count + " incombat " +  copy.m_MembersInCombat);
		// A member whose AIEntity carries a different squad ID is only logged and stays in the
		// squad.
		foreach(UID u in copy.m_SquadMembers)
		{
			if(u.GetComponent<AIEntity>().m_SquadID != copy.m_SquadID)
			{
				Debug.LogError("Error squad member " + u.name + " has INCORRECT squadID" 
					+ u.GetComponent<AIEntity>().m_SquadID);
			}
		}

		// Provider IDs are added without the checks used for members, so each list keeps its saved
		// length and order.
		copy.m_ActionProviders = new List<UID>[m_ActionProviders.Length];
		int i2 = 0;
		foreach (List<uint> list in m_ActionProviders)
		{
			copy.m_ActionProviders[i2] =  new List<UID>();
			foreach (uint u in list)
				copy.m_ActionProviders[i2].Add(AIWorld.Get().GetUID(u));
			i2++;
		}

		return copy;
	}
}
#region Last seen
/// <summary>
/// One sighting: where and when, in timeSinceLevelLoad, an entity was last seen, and its group.
/// </summary>
[System.Serializable]
public class LastSeenInfo
{
	public float m_LastSeenTime;
	public uint m_LastSeenID;
	public Vector3 m_LastSeenPos;
	public GroupID m_Group;
	/// <summary>
	/// Not written to XML; CloneSave clears it, so only m_LastSeenID survives a save.
	/// </summary>
	[XmlIgnore]
	public UID m_DebugUID;

	public LastSeenInfo() { }
	public LastSeenInfo(UID u)
	{
		m_DebugUID = u;
		m_LastSeenPos = u.transform.position;
		m_LastSeenID = u.GetID();
		m_LastSeenTime = Time.timeSinceLevelLoad;
		m_Group = u.m_Group;
	}

	/// <summary>
	/// Makes the time relative for saving: seen at 50 with the level time at 80 gives -30.
	/// </summary>
	public LastSeenInfo CloneSave()
	{
		LastSeenInfo l = new LastSeenInfo();
		l.m_LastSeenTime = m_LastSeenTime - Time.timeSinceLevelLoad;
		l.m_LastSeenID = m_LastSeenID;
		l.m_LastSeenPos = m_LastSeenPos;
		l.m_DebugUID = null;
		l.m_Group = m_Group;
		return l;
	}
}

/// <summary>
/// One group's enemy sightings, held both in a dictionary keyed by ID and in a list used for scans.
/// SetLastSeenEnemyPosition and Remove keep both holding the same objects.
/// </summary>
public class LastSeenInfoContainer
{
	public GroupID m_Group;
	public Dictionary<uint, LastSeenInfo> m_LastSeenInfoDic = new Dictionary<uint, LastSeenInfo>();
	public List<LastSeenInfo> m_LastSeenInfoList = new List<LastSeenInfo>();
	/// <summary>
	/// Reused buffer, so Update collects IDs first and never removes from the list it is looping
	/// over.
	/// </summary>
	private List<uint> m_keysToRemove = new List<uint>();
	public LastSeenInfoContainer(GroupID _group)
	{
		m_Group = _group;
	}

	/// <summary>
	/// Skips null, dead, unconscious or non-AIEntity targets. A known ID is updated in place, so
	/// each ID has at most one entry.
	/// </summary>
	public void SetLastSeenEnemyPosition(UID u)
	{
		if (u == null || u.m_Dead || !u.m_Concious)
			return;
		if (u.GetComponent<AIEntity>() == null)
			return;

	LastSeenInfo info = null;
		if(m_LastSeenInfoDic.TryGetValue(u.GetID(), out info))
		{
			
			info.m_LastSeenPos = u.transform.position;
			info.m_LastSeenTime = Time.timeSinceLevelLoad;
		}
		else
		{
			LastSeenInfo newInfo = new LastSeenInfo(u);
			m_LastSeenInfoDic.Add(u.GetID(), newInfo);
			m_LastSeenInfoList.Add(newInfo);
		}
	}
	/// <summary>
	/// Keeps sightings newer than _timeLimit seconds and strictly closer than _maxDist, in list
	/// order. At level time 100 with a limit of 10, only times above 90 pass.
	/// </summary>
	public List<LastSeenInfo> GetNearestSquadEnemyPositionList(Vector3 _pos , float _maxDist, float _timeLimit)
	{
		List<LastSeenInfo> nearbyList = new List<LastSeenInfo>();
		float time = Time.timeSinceLevelLoad - _timeLimit;
        for (int i = 0; i < m_LastSeenInfoList.Count; i++)
        {
            LastSeenInfo info = m_LastSeenInfoList[i];
            if (info.m_LastSeenTime > time)
			{
				if((info.m_LastSeenPos - _pos).magnitude < _maxDist)
				{
					nearbyList.Add(info);
				}
			}

		}
		return nearbyList;
	}

	public LastSeenInfo GetLastSeenInfoForID(uint ID)
	{
		if(m_LastSeenInfoDic.ContainsKey(ID))
		{
			return m_LastSeenInfoDic[ID];
		}
		return null;
	}

	/// <summary>
	/// Returns Vector3.zero when no sighting is recent enough.
	/// </summary>
	public Vector3 GetNearestEnemyPosition(Vector3 _pos, float _timeLimit)
	{
		float time = Time.timeSinceLevelLoad - _timeLimit;

		float s = float.MaxValue;
		Vector3 nearest = Vector3.zero;
		for (int i = 0; i < m_LastSeenInfoList.Count; i++)
        {
            LastSeenInfo info = m_LastSeenInfoList[i];
            if (info.m_LastSeenTime > time)
			{
				Vector3 off = _pos -  info.m_LastSeenPos;
				float _s = off.magnitude;
				if(_s < s)
				{
					s = _s;
					nearest = info.m_LastSeenPos;
				}
			}
		}
		return nearest;
	}
	/// <summary>
	/// The best distance starts at _radius, so only sightings strictly inside it count; returns
	/// null when none do.
	/// </summary>
	public LastSeenInfo GetNearestEnemyInfo(Vector3 _pos, float _timeLimit, float _radius)
	{
		float time = Time.timeSinceLevelLoad - _timeLimit;

		float s = _radius;
		LastSeenInfo nearest = null;
		for (int i = 0; i < m_LastSeenInfoList.Count; i++)
        {
            LastSeenInfo info = m_LastSeenInfoList[i];
            if (info.m_LastSeenTime > time)
			{
				Vector3 off = _pos -  info.m_LastSeenPos;
				float _s = off.magnitude;
				if(_s < s)
				{
					s = _s;
					nearest = info;
				}
			}
		}
		return nearest;
	}
	/// <summary>
	/// The time cutoff rises to each accepted sighting's time, so later ones must be newer still.
	/// With a cutoff of 90 and entries at 95, 92 and 98 all in range, 95 is taken, 92 is skipped
	/// and 98 is returned. Note the radius comes before the time limit here.
	/// </summary>
	public LastSeenInfo GetYoungestSeenInfo(Vector3 _pos, float _radius,  float _timeLimit)
	{
		float time = Time.timeSinceLevelLoad - _timeLimit;

		LastSeenInfo youngest = null;
		for (int i = 0; i < m_LastSeenInfoList.Count; i++)
        {
            LastSeenInfo info = m_LastSeenInfoList[i];
            if (info.m_LastSeenTime > time)
			{
				Vector3 off = _pos -  info.m_LastSeenPos;
				float _s = off.magnitude;
				if(_s < _radius)
				{
					time = info.m_LastSeenTime;
					youngest = info;
				}
			}
		}
		return youngest;
	}


	/// <summary>
	/// Drops sightings older than _killAfter and those whose ID no longer resolves or whose entity
	/// is dead or unconscious. With debug on, each live sighting draws a circle whose radius is its
	/// age plus 0.3.
	/// </summary>
	public void Update(float _killAfter)
	{
		m_keysToRemove.Clear();
		for (int i = 0; i < m_LastSeenInfoList.Count; i++)
        {
            LastSeenInfo info = m_LastSeenInfoList[i];
            float age = Time.timeSinceLevelLoad - info.m_LastSeenTime;
			UID uid = AIWorld.Get().GetUID(info.m_LastSeenID);
			if(DebugOptions.ms_DebugEnabled)
			{
				VelleZo.ScreenLog(" FM_LS" + m_Group, " LastSeen " + uid + " age "+ age);
			}
			if(age > _killAfter || uid == null || uid.m_Dead || !uid.m_Concious)
			{
				m_keysToRemove.Add(info.m_LastSeenID);
			}
			else
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					VelleZo.DrawCircle(info.m_LastSeenPos, Time.timeSinceLevelLoad - info.m_LastSeenTime  + 0.3F, Color.green, DebugLineType.GetTarget);
					VelleZo.DrawLine(info.m_LastSeenPos, info.m_LastSeenPos + (Vector3.forward * (Time.timeSinceLevelLoad - info.m_LastSeenTime + 0.3F)), Color.green, DebugLineType.GetTarget);
				}
			}
		}

		for (int i = 0; i < m_keysToRemove.Count; i++)
		{
			Remove(m_keysToRemove[i]);
		}
	}

	/// <summary>
	/// Unknown IDs do nothing; List.Remove matches by reference, since LastSeenInfo does not
	/// override Equals.
	/// </summary>
	public void Remove(uint id)
	{
		if(m_LastSeenInfoList != null && m_LastSeenInfoDic != null)
		if(m_LastSeenInfoDic.ContainsKey(id))
		{
			m_LastSeenInfoList.Remove(m_LastSeenInfoDic[id]);
			m_LastSeenInfoDic.Remove(id);
		}
	}
}
#endregion
#region Squad
/// <summary>
/// Runtime state of one squad. The six-slot arrays are indexed by action. SquadSave rebuilds the
/// fields marked XmlIgnore.
/// </summary>
[System.Serializable]
public class Squad : System.IComparable<Squad>
{
	 public int m_SquadID;
	  public bool m_NeverRemove;
	 public GroupID m_GroupID;
	/// <summary>
	/// Key for CompareTo.
	/// </summary>
	public float m_SortValue;
	 public GroupID m_PrimaryEnemy;
	 public int m_MembersInCombat;
	 public bool m_IsReinforcements;
	 [XmlIgnore]
	public Compound m_Compound;
	public FakeCiv m_FakeSquad;

	[XmlIgnore]
	public float[] m_Events = new float[6];

	 [XmlIgnore]
	public List<UID> m_SquadMembers = new List<UID>();
	 public int[] m_Actions = new int[6];

	 [XmlIgnore]
	 public List<UID>[] m_ActionProviders = new List<UID>[6];
	 public string m_Debug = string.Empty;


	 private float __LastTimeSquadWasInCombat;
	  public float m_LastTimeSquadWasInCombat
	{
		 // While any member is in combat, each read stamps the current time, so afterwards the
		 // value is the last in-combat read or set.
		 get { if (m_IsInCombat) __LastTimeSquadWasInCombat = Time.time; return __LastTimeSquadWasInCombat; }
		 set {__LastTimeSquadWasInCombat = value; }
	}
	 public bool m_IsInCombat { get {return m_MembersInCombat > 0; } }

	public Squad() { }
	/// <summary>
	/// An out-of-range group is logged but kept. All six provider lists are created, events are
	/// zeroed and the combat time starts at now.
	/// </summary>
	public Squad(int index, GroupID _group, bool reinforcements = false, Compound _compound = null)
	{
		if (_group > GroupID.ScienceFaction)
		{
			UnityEngine.Debug.LogError( " how did that happen groupID out of range " + _group);
		}
		m_SquadID = index;
		m_GroupID = _group;
		m_Compound = _compound;
		for (int i = 0; i < 6; i++)
		{
			m_ActionProviders[i] = new List<UID>();
		}
		for (int i = 0; i < 6; i++)
		{
			m_Events[i] = 0;
		}
		m_LastTimeSquadWasInCombat = UnityEngine.Time.time;
		m_IsReinforcements = reinforcements;
	}
	public Squad ShallowCopy()
	{
		// MemberwiseClone copies field values only, so arrays, lists and the compound are shared
		// with the original.
		return (Squad) this.MemberwiseClone();
	}
	/// <summary>
	/// Nulls m_Events and m_Actions, and empties rather than replaces the member list. Lists shared
	/// with shallow copies are emptied too.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < m_ActionProviders.Length; i++)
		{
			if (m_ActionProviders[i] != null)
			{
				m_ActionProviders[i].Clear();
				m_ActionProviders[i] = null;
			}
		}
		this.m_Events = null;
		 
		 this.m_Actions = null;
		 this.m_SquadMembers.Clear();
		 this.m_Compound = null;
		
	}
	
	/// <summary>
	/// Sorts ascending by m_SortValue; a null argument throws when its field is read.
	/// </summary>
	public int CompareTo(Squad o) 
	{
		if(o.m_SortValue < this.m_SortValue )
		{
			return 1;
		}else if(o.m_SortValue > this.m_SortValue )
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Each member must have an AIEntity component.
	/// </summary>
	public float GetThreat()
	{
		float squadThreat = 0;
		for (int i = 0; i < m_SquadMembers.Count; i++)
		{
			float threat = m_SquadMembers[i].GetComponent<AIEntity>().GetThreat();
			squadThreat += threat;
		}
		return squadThreat;
	}

	/// <summary>
	/// The first member leads; null for an empty squad.
	/// </summary>
	public AIEntity GetLeader()
	{
		if (m_SquadMembers.Count > 0)
		{
			return m_SquadMembers[0].GetComponent<AIEntity>();
		}
		return null;
	}

	/// <summary>
	/// Formation slots: the leader at zero, then rows one unit further down, alternating right and
	/// left. Index 3 gives (1, -2, 0). Indexes past 6 and non-members get zero, the same as the
	/// leader.
	/// </summary>
	public UnityEngine.Vector3 GetMemberOffset(AIEntity aie)
	{
		int ind = GetMemberIndex(aie);
		if (ind == 0)
		{
			return UnityEngine.Vector3.zero;
		}
		else if (ind == 1)
		{
			return UnityEngine.Vector3.down + UnityEngine.Vector3.right;
		}
		else if (ind == 2)
		{
			return UnityEngine.Vector3.down - UnityEngine.Vector3.right;
		}
		else if (ind == 3)
		{
			return (UnityEngine.Vector3.down * 2) + UnityEngine.Vector3.right;
		}
		else if (ind == 4)
		{
			return (UnityEngine.Vector3.down * 2) - UnityEngine.Vector3.right;
		}
		else if (ind == 5)
		{
			return (UnityEngine.Vector3.down * 3) + UnityEngine.Vector3.right;
		}
		else if (ind == 6)
		{
			return (UnityEngine.Vector3.down * 3) - UnityEngine.Vector3.right;
		}
		return UnityEngine.Vector3.zero;
	}

	private int GetMemberIndex(AIEntity aie)
	{
		for (int i = 0; i < m_SquadMembers.Count; i++)
		{
			if (m_SquadMembers[i] == aie.m_UID)
			{
				return i;
			}
		}
		// Not found also returns 0, so a non-member is treated as the leader.
		return 0;
	}




}
#endregion
#region Request	
/// <summary>
/// Equal when both components are equal. The XOR hash makes (x, y) and (y, x) collide when T and S
/// match. Equals(object) casts, so a non-Pair argument throws.
/// </summary>
public class Pair<T, S> : System.IEquatable<Pair<T, S>>
{
	public T A;
	public S B;
	public Pair(T a, S b) { this.A = a; this.B = b; }

	public override int GetHashCode()
	{
		return A.GetHashCode() ^ B.GetHashCode();
	}

	public bool Equals(Pair<T, S> other)
	{
		if (other.A.Equals(A) && other.B.Equals(B))
		{
			return true;
		}
		return false;
	}
	public override bool Equals(System.Object obj)
	{
		return Equals((Pair<T, S>)obj);
	}
	public static bool operator ==(Pair<T, S> a, Pair<T, S> b)
	{
		return a.Equals(b);
	}
	public static bool operator !=(Pair<T, S> a, Pair<T, S> b)
	{
		return !(a == b);
	}

}

	#endregion
	#region saload
/// <summary>
/// An asked-for number of units at a position, with weight, stamped with the level time when it is
/// made.
/// </summary>
public class Request
{
	 public UnityEngine.Vector3 m_Pos;
	 public float m_Importance;
	 public int m_Count;
	 public float m_Time;
	 public Request(UnityEngine.Vector3 _pos, int _count, float _importance)
	{
		m_Pos = _pos;
		m_Importance = _importance;
		m_Count = _count;
		m_Time = UnityEngine.Time.timeSinceLevelLoad;
	}
	public Request(){}
}

/// <summary>
/// Snapshot of a SquadManager: the next squad ID, the recent requests and one SquadSave per squad,
/// in the dictionary's value order.
/// </summary>
public class SquadManagerSave
{
	 public List<SquadSave> m_Squads = new List<SquadSave>();

	 public int m_SquadID;

	 public List<Request> m_RecentRequests = null;
	public SquadManagerSave(SquadManager _other)
	{
		m_SquadID = _other.m_SquadID;
		m_RecentRequests = new List<Request>();
		// The list is new, but the Request objects are shared with the manager.
		foreach (Request r in _other.m_RecentRequests)
		{
			m_RecentRequests.Add(r);
		}
		foreach (Squad s in _other.m_Squads.Values)
		{
			m_Squads.Add(new SquadSave(s));
		}
	}
	public SquadManagerSave(){}

}
#endregion
