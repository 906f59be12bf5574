/*
 * Spawns an agent prefab at a spawn point when an interaction ends, at most once until a SaveGame
 * reset clears m_Spawned. The new agent gets m_SpawnInteraction as its queued interaction. When
 * both a Wardrobe and that interaction are present, enabling the agent's cloth is put off until
 * that interaction ends.
 */
using UnityEngine;

public class BI_Spawn : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	public Transform m_ToSpawn;

	public Transform m_SpawnPoint;

	public BasicInteractable m_SpawnInteraction;

	private bool m_Spawned;

	private void Awake()
	{
		SaveGame.OnReset += OnReset;
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void OnReset(int pass, bool lastPass)
	{
		m_Spawned = false;
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
		if (m_Spawned)
		{
			return;
		}
		if (m_ToSpawn == null)
		{
			Debug.LogError("No SpawnAgent object specified for BI_Spawn");
			return;
		}
		AgentAI component = m_ToSpawn.GetComponent<AgentAI>();
		// A prefab without AgentAI always spawns. One with AgentAI spawns only if no agent of its
		// class exists yet and this is not a remote network client.
		if (component == null || (AgentAI.GetAgent(component.GetClass()) == null && !SrNetworkManager.RemoteClient))
		{
			AgentAI agentAI = AgentAI.Spawn(m_ToSpawn.gameObject, m_SpawnPoint.transform.position, m_SpawnPoint.transform.rotation);
			Wardrobe componentInChildren = agentAI.GetComponentInChildren<Wardrobe>();
			if (componentInChildren != null && m_SpawnInteraction != null)
			{
				componentInChildren.m_FacilyWillEnableCloth = true;
				m_SpawnInteraction.m_EnableClothAtEnd = true;
			}
			else
			{
				Debug.LogError(string.Concat(agentAI, " Cant delay cloth enable because wardrobe ", componentInChildren, " m_SpawnInteraction ", m_SpawnInteraction));
			}
			if (m_SpawnInteraction != null && agentAI != null)
			{
				agentAI.m_QueueInteract = m_SpawnInteraction;
			}
		}
		// This is set even when the class check skips spawning, so later ends do nothing until a
		// reset.
		m_Spawned = true;
	}

	public void InteractionCancel(AIEntity aie)
	{
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}
}
