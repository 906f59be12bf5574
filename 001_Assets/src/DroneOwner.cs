/*
 * Keeps an AI entity's support drones in step with its DroneCountIncrease modifier. Unless this is
 * a remote client, each rise in the rounded modifier spawns a drone and each fall despawns the
 * oldest one, or cancels a pending respawn if no drone is in the list. Spawned drones report their
 * Killed event back here. The dead drone leaves the list, and a coroutine brings a replacement
 * back in the same follow slot after the respawn time, unless a cancellation is owed. Awake must
 * run before Start, which hooks the modifier callback and applies the current count once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneOwner : MonoBehaviour
{
	private readonly List<FlyingSimpleDroneAI> m_Drones = new List<FlyingSimpleDroneAI>();

	public Vector3 m_DroneAttachmentOffset;

	public Vector3 m_DroneAttachmentRotation;

	/// <summary>
	/// Count of respawns to cancel. Each removal that finds the list empty adds one, and each
	/// finished respawn timer uses one up instead of spawning.
	/// </summary>
	private int m_DeleteRespawning;

	private AIEntity m_AIEntity;

	/// <summary>
	/// Seconds left on a running respawn, counted down by RespawnDrone and set to zero when it
	/// ends. It is one field, so every running respawn coroutine writes to it.
	/// </summary>
	private float m_TimeToNextRespawn;

	/// <summary>
	/// The drones that the entity's DroneCountIncrease modifier (its drone gear) gives it, alive or respawning.
	/// </summary>
	private int m_DroneCount;

	/// <summary>
	/// True when the entity has the ability with id 1399 and it is active. New and respawned drones
	/// spawn in this state, and DeployDrones passes it to each drone.
	/// </summary>
	private bool DronesDeployed
	{
		get
		{
			Ability ability = m_AIEntity.GetAbilities().GetAbility(1399);
			return ability != null && ability.IsActive();
		}
	}

	private int SquadID => m_AIEntity.m_SquadID;

	private void Awake()
	{
		m_AIEntity = GetComponent<AIEntity>();
	}

	private void Start()
	{
		m_AIEntity.m_Modifiers.RegisterEventCallback(ModifierType.DroneCountIncrease, OnDroneCountChanged);
		// Applies the modifier value present at start, so the drones exist without waiting for the
		// modifier to change.
		OnDroneCountChanged(ModifierType.DroneCountIncrease);
	}

	/// <summary>
	/// The server adds a drone of the item manager's drone prefab for each one the modifier adds and removes one for
	/// each it takes away; a remote client is given the drones that the server spawns.
	/// </summary>
	private void OnDroneCountChanged(ModifierType modType)
	{
		if (SrNetworkManager.RemoteClient)
		{
			return;
		}
		// Example: a modifier of 2.4 rounds to 2. With m_DroneCount at 0, the first loop adds two
		// drones; a later drop to 1 runs the second loop once.
		int count = Mathf.RoundToInt(m_AIEntity.m_Modifiers.GetModifierAdditive(ModifierType.DroneCountIncrease));
		for (; m_DroneCount < count; m_DroneCount++)
		{
			AddSupportDrone(Manager.GetItemManager().m_DronePrefab, -1);
		}
		for (; m_DroneCount > count; m_DroneCount--)
		{
			RemoveSupportDrone();
		}
	}

	public void RemoveSupportDrone()
	{
		if (m_Drones.Count > 0)
		{
			// Removes the oldest drone first. Its Killed callback is unhooked so that no later
			// Killed event from it reaches AIEntityEventDroneKilled and starts a respawn.
			m_Drones[0].DoDespawn(2);
			m_Drones[0].UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventDroneKilled);
			m_Drones.RemoveAt(0);
		}
		else
		{
			// There is no drone to remove, so a respawn in progress is marked to be dropped when
			// its timer ends.
			m_DeleteRespawning++;
		}
	}

	public FlyingSimpleDroneAI AddSupportDrone(Transform donePrefab, int followIndex)
	{
		if (donePrefab != null)
		{
			FlyingSimpleDroneAI component = SpawnManager.SpawnFromPrefab(donePrefab, base.transform.position, null, SquadID).GetComponent<FlyingSimpleDroneAI>();
			if (followIndex < 0)
			{
				// A negative index means append: the slot is the current list count, so two drones
				// in the list give slot 2.
				followIndex = m_Drones.Count;
			}
			component.SetOwner(m_AIEntity);
			component.SetFollow(followIndex);
			component.SpawnDrone(DronesDeployed);
			component.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventDroneKilled);
			component.UpdateXrayColor();
			m_Drones.Add(component);
			return component;
		}
		return null;
	}

	internal void DeployDrones(bool _deploy)
	{
		for (int i = 0; i < m_Drones.Count; i++)
		{
			if (m_Drones[i] != null)
			{
				m_Drones[i].Deploy(DronesDeployed);
			}
		}
	}

	private void AIEntityEventDroneKilled(AIEntity _target, AIEventNotification _event)
	{
		if (_event != 0)
		{
			return;
		}
		FlyingSimpleDroneAI flyingSimpleDroneAI = _target as FlyingSimpleDroneAI;
		flyingSimpleDroneAI.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEventDroneKilled);
		// The drone leaves the list, and its follow slot is passed to the respawn. A drone not
		// found in the list starts no respawn.
		int num = m_Drones.LastIndexOf(flyingSimpleDroneAI);
		if (num >= 0)
		{
			m_Drones.RemoveAt(num);
			StartCoroutine(RespawnDrone(flyingSimpleDroneAI.FollowIndex));
		}
		// Raised whenever the list is empty after this event, including for a drone that was not
		// in the list.
		if (m_Drones.Count == 0)
		{
			m_AIEntity.CallBackAIEvents(AIEventNotification.LastDroneDead);
		}
	}

	public float TimeToNextRespawn => m_TimeToNextRespawn;

	/// <summary>
	/// Base of 120 seconds scaled by the global progression multiplier; a multiplier of 0.5 gives
	/// 60 seconds.
	/// </summary>
	public float RespawnTime => 120f * ProgressionManager.Get().GetGlobalBonus(ProgressionManager.BonusType.AgentDroneRespawnTimeMultiplier);

	public IEnumerator RespawnDrone(int followIndex)
	{
		m_TimeToNextRespawn = 120f;
		float timeToRespawn = Manager.GameTime + RespawnTime;
		while (Manager.GameTime < timeToRespawn)
		{
			// Counts down the remaining time, clamped so it never rises above its previous value
			// and never goes below zero.
			m_TimeToNextRespawn = Mathf.Clamp(timeToRespawn - Manager.GameTime, 0f, m_TimeToNextRespawn);
			yield return null;
		}
		m_TimeToNextRespawn = 0f;
		// A respawn happens only for an owner that still exists, is enabled and is not dead. In
		// that case a pending cancellation is used up instead of spawning a drone.
		if (!(base.transform == null) && base.enabled && !m_AIEntity.m_Dead)
		{
			if (m_DeleteRespawning > 0)
			{
				m_DeleteRespawning--;
				yield break;
			}
			FlyingSimpleDroneAI flyingSimpleDroneAI = AddSupportDrone(Manager.GetItemManager().m_DronePrefab, followIndex);
			flyingSimpleDroneAI.ForceDeploy();
			flyingSimpleDroneAI.SpawnDrone(DronesDeployed);
		}
	}

	/// <summary>
	/// Checks each listed drone's m_Dead flag; an empty list returns false.
	/// </summary>
	public bool AnyDronesAlive()
	{
		for (int i = 0; i < m_Drones.Count; i++)
		{
			if (!m_Drones[i].m_Dead)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateXrayColor()
	{
		foreach (FlyingSimpleDroneAI drone in m_Drones)
		{
			drone.UpdateXrayColor();
		}
	}
}
