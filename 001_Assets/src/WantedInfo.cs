/*
 * Plain data records: WantedInfo holds one tracked entity's last sighting, guilt and suspicion
 * values, and FactionSave pairs a Faction with its GroupID for serialization.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

public class WantedInfo
{
	public uint m_UIDID;

	[XmlIgnoreAttribute]
	public UID m_UID;

	public Vector3 m_LastSeenPosition;
	public float m_WhenSeen;
	public float m_Guilt;
	public float m_SuspicionFade;
	public string m_DebugName;
}

[Serializable]
public class FactionSave
{
	public Faction m_Faction;
	public GroupID m_Group;
	
	public FactionSave(Faction _faction)
	{
		
	}

	public FactionSave()
	{

	}

	public Faction CreateFaction()
	{
		return null;
	}
}
