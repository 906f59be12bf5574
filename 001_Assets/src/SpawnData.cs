/*
 * A spawn point that registers itself with the compound area under its position at Start. It
 * reports it can spawn only while neither its spawn nor its despawn interaction is in use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpawnItem
{
	public Vector3 m_Pos;
	public float m_Importance;
	
	public SpawnItem(Vector3 _pos, float _importance)
	{
		m_Pos = _pos;
		m_Importance = _importance;
	}
}
public class SpawnData : MonoBehaviour 
{
	public BasicInteractable m_SpawnInteraction = null;
	public BasicInteractable m_DeSpawnInteraction = null;
	
	private Queue<SpawnItem> m_InvestigatePosQueue;

	void Start()
	{
		
		CompoundArea a = TileMap.Get().GetCompoundArea(transform.position);
		// A point outside every compound area only logs errors and is never registered.
		if(a == null)
		{
			Debug.LogWarning("TODO: Put spawn points that do not have valid compoundAreas into a global pool", this.transform);
			Debug.LogError(name + " does not belong to a compound ", this.gameObject);
		}
		else
		{
			a.RegisterSpawnPoint(this);
		}
	}

	public bool CanSpawn()
	{
		// Both interactions must be assigned; a null one throws here.
		return !m_DeSpawnInteraction.IsInUse(true, true, null) && !m_SpawnInteraction.IsInUse(true,true,null);
	}
	
	internal Vector3 GetSpawnPoint()
	{
		return transform.position;
	}
}
