/*
 * Stores a list of entities as numeric ids for saving and turns them back into UID objects on
 * load.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class SaveUIDList
{
	public List<uint> m_Keys;

	public SaveUIDList()
	{}
	
	public static SaveUIDList FromList(List<UID> _list)
	{
		SaveUIDList sd = new SaveUIDList();
		sd.m_Keys = new List<uint>();
		if(_list != null)
		{
			foreach (UID uid in _list)
			{
				// Null entries are dropped, while despawned ones are logged but still kept.
				if (uid == null)
				{
					continue;
				}
		
				if (uid.m_Despawned)
				{
					Debug.LogError("despawned entity in save list " + uid);
					//save data is corrupt at time of save
				}
		
				sd.m_Keys.Add(uid.GetID());
			}
		}
		return sd;
	}

	public List<UID> ToList(bool _log, string _owner)
	{
		List<UID> _list = new List<UID>();
		for (int i = 0; i < m_Keys.Count; i++)
		{
			// Ids that resolve to nothing are logged and left out, so the list can shrink; with
			// _log set, every index is printed whether or not it resolved.
			UID uid = AIWorld.Get().GetUID(m_Keys[i]);
			if(uid == null)
			{
				Debug.LogError("null entity in save list id: " + m_Keys[i]);
			}
			else
			{
				_list.Add(uid);
			}
			
			if(_log)
			{
				Debug.Log( _owner + " index: " + i + " witness id: " + m_Keys[i] + " uid " + uid);
			}
		}
		return _list;
	}
}
