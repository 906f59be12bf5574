/*
 * Spawns the assigned agent prefab at this transform's position and rotation when DoSpawn is
 * called. In the editor, it draws an icon above the point based on words in the prefab's name.
 */
using UnityEngine;

public class SpawnAgent : MonoBehaviour 
{
	public Transform m_Prefab;
	
	public void DoSpawn()
	{
		AgentAI.Spawn(m_Prefab.gameObject,transform.position,transform.rotation,null,false);
	}

	public void OnDrawGizmos()
	{
		// Each word is checked separately, so a name containing several of them draws several
		// icons at the same spot.
		if(m_Prefab != null && m_Prefab.name.Contains("Assassin"))
		{
			Gizmos.DrawIcon(transform.position + transform.up, "Agent_Assasin_Gizmo.png");
		}
		if(m_Prefab != null && m_Prefab.name.Contains("Soldier"))
		{
			Gizmos.DrawIcon(transform.position + transform.up, "Agent_Soldier_Gizmo.png");
		}
		if(m_Prefab != null && m_Prefab.name.Contains("Support"))
		{
			Gizmos.DrawIcon(transform.position + transform.up, "Agent_Support_Gizmo.png");
		}
		if(m_Prefab != null && m_Prefab.name.Contains("Hacker"))
		{
			Gizmos.DrawIcon(transform.position + transform.up, "Agent_Hacker_Gizmo.png");
		}
	}
}
