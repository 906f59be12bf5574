/*
 * Holds one group's standing toward every other group, its wanted records and its memory of where
 * enemies were last seen. The GroupID constructor builds one Relationship per group and seeds
 * m_Like from a fixed table scaled by FactionManager.m_AllyThreshold. UpdateMasks then caches
 * FactionManager's enemy and ally answers as bitmasks, so it has to be rerun whenever those
 * answers change. The last-seen queries forward to a LastSeenInfoContainer made in that
 * constructor. The parameterless constructor, which XmlSerializer needs, leaves that container and
 * every Relationship slot null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class Faction 
{
	public GroupID m_Group;
	public string m_Name;
	/// <summary>
	/// XmlSerializer cannot write a Dictionary, so the wanted table is left out of XML saves, and
	/// it is also hidden from Unity's inspector.
	/// </summary>
	[HideInInspector]
	[XmlIgnoreAttribute]
	public Dictionary<UInt32,WantedInfo> m_Wanted = new Dictionary<UInt32, WantedInfo>();
	[XmlIgnoreAttribute]
	public List<WantedInfo> m_WantedValues = new List<WantedInfo>();
	public float m_Bravery;
	/// <summary>
	/// Holds one slot per GroupID value, indexed by (int)GroupID, and only the GroupID constructor
	/// fills it.
	/// </summary>
	public Relationship[] m_Relationships = new Relationship[(int)GroupID.MaxGroupCount];
	/// <summary>
	/// Bit f is set when group f counts as an ally or an enemy; see UpdateMasks.
	/// </summary>
	public int m_Allies = 0;
	public int m_Enemies = 0;
	[XmlIgnoreAttribute]
	public LastSeenInfoContainer m_LastSeenInfo = null;

	public Faction(GroupID id)
	{
		m_Group = id;
		m_LastSeenInfo = new LastSeenInfoContainer(id);
		for(int i = 0; i < (int)GroupID.MaxGroupCount;++i)
		{
			m_Relationships[i] = new Relationship();
			// This runs after the Relationship exists because SetDefaultRelationship writes into
			// it; pairs the table does not list keep m_Like at 0.
			SetDefaultRelationship(id,i);
		}
	}
	public Faction()
	{

	}

	/// <summary>
	/// MemberwiseClone copies references only, so the copy shares m_Wanted, m_WantedValues,
	/// m_Relationships and m_LastSeenInfo with this Faction, and a change through either one shows
	/// in both.
	/// </summary>
	public Faction ShallowCopy()
	{
		return (Faction)this.MemberwiseClone();
	}
	/// <summary>
	/// Seeds this faction's m_Like toward group f with either -1 or a multiple of m_AllyThreshold:
	/// 1.1 puts it past the threshold, while 0.3 and 0.5 fall short of it. For example, with a
	/// threshold of 10, Police start at 11 toward Civs and at 3 toward Corporate. Pairs not listed,
	/// including several self-pairs, stay at 0.
	/// </summary>
	public void SetDefaultRelationship(GroupID id, int f)
	{
		if(id == GroupID.Resistance)
		{
			if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .5f;
			}
			else if(f == (int)GroupID.Eternals)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Civs)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Gangs)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = -1;
			}
		}
		else if(id == GroupID.Police)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Eternals)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Civs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Gangs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}
		else if(id == GroupID.Corporate)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Civs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Gangs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}
		else if(id == GroupID.Eternals)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Eternals)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Civs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}
		else if(id == GroupID.Russian)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Gangs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Eternals)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}
		else if(id == GroupID.Civs)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Gangs)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Eternals)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
			else if(f == (int)GroupID.Russian)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}
		else if(id == GroupID.Gangs)
		{
			if(f == (int)GroupID.Resistance)
			{
				m_Relationships[f].m_Like = -1;
			}
			else if(f == (int)GroupID.Police)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * 1.1f;
			}
			else if(f == (int)GroupID.Corporate)
			{
				m_Relationships[f].m_Like = FactionManager.m_AllyThreshold * .3f;
			}
		}

	}

	public void UpdateMasks()
	{
		// Both masks are cleared first so that groups which are no longer allies or enemies drop
		// out.
		m_Enemies = 0;
		m_Allies = 0;
		for(int f = 0; f < (int) GroupID.MaxGroupCount; ++f)
		{
			if(FactionManager.Get().IsEnemy(m_Group,(GroupID)f))
			{
				// The shift uses f&31, so each mask holds 32 distinct groups; f = 32 would land
				// back on bit 0.
				m_Enemies |= (1 << (f&31));
			}
			if(FactionManager.Get().IsAlly(m_Group,(GroupID)f))
			{
				m_Allies |= (1 << (f&31));
			}
		}
	}

	/// <summary>
	/// Records that u was seen. With debugging on, it first logs mismatches between the groups of
	/// viewer, faction and u, but the logging never stops the record from being stored.
	/// </summary>
	public void SetLastSeenEnemyPosition(AIEntity _viewer, UID u)
	{
		if(DebugOptions.ms_DebugEnabled)
		{
			if(!u.IsEnemy(m_Group))
			{
			}
			if(_viewer != null && _viewer.m_Group != m_Group)
			{
				Debug.LogError("viewer was not correct group "+_viewer+" faction "+m_Group+" viewer "+_viewer+" enemy "+u);
			}
			if(_viewer != null && _viewer.m_Group == u.m_Group)
			{
				Debug.LogError("viewer Save Group as enemy "+_viewer+" faction "+m_Group+" viewer "+_viewer+" enemy "+u);
			}
			if(m_Group == u.m_Group)
			{
				Debug.LogError("Faction group save as thing witnessed "+_viewer+" faction "+m_Group+" viewer "+_viewer+" enemy "+u);
			}
			if(_viewer != null && DebugOptions.ms_DebugEnabled)
			{
				_viewer.Log(" Add a Last Seen of "+u.name+" at pos " + u.transform.position+" stack: "+Utils.GetStackTrace(6));
			}
			if(_viewer != null)
			{
				GroupID me = _viewer.m_Group;
				GroupID enemy = u.m_Group;
				if(me == GroupID.Police || enemy == GroupID.Police)
				{
					if(me == GroupID.Corporate|| enemy == GroupID.Corporate)
					{
						{
							Debug.LogError("debug me ");
						}
					}
				}
			}
		}


		m_LastSeenInfo.SetLastSeenEnemyPosition(u);

	}

	public List<LastSeenInfo> GetLastSeenNearestEnemyPositionList(Vector3 _pos, float _maxdist, float _timeLimit)
	{
		return m_LastSeenInfo.GetNearestSquadEnemyPositionList(_pos,_maxdist,_timeLimit);
	}
	public LastSeenInfo GetLastSeenInfoForID(UInt32 ID)
	{
		return m_LastSeenInfo.GetLastSeenInfoForID(ID);
	}

	/// <summary>
	/// Returns only a position, so callers get no age or identity with it; the other wrappers
	/// return LastSeenInfo objects.
	/// </summary>
	public Vector3 GetLastSeenNearestEnemyPosition(Vector3 _pos, float _timeLimit)
	{
		return m_LastSeenInfo.GetNearestEnemyPosition(_pos,_timeLimit);
	}
	public LastSeenInfo GetLastSeenYoungestSeenInfo(Vector3 _pos, float _radius,float _timeLimit)
	{
		return m_LastSeenInfo.GetYoungestSeenInfo(_pos,_radius,_timeLimit);
	}
	/// <summary>
	/// Takes timeLimit before radius, the reverse of GetLastSeenYoungestSeenInfo, and passes them
	/// on in that order.
	/// </summary>
	public LastSeenInfo GetLastSeenNearestEnemyInfo(Vector3 _pos, float _timeLimit,float _radius)
	{
		return m_LastSeenInfo.GetNearestEnemyInfo(_pos,_timeLimit,_radius);
	}
}
