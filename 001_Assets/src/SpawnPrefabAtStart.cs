/*
 * Spawns a prefab at this transform, optionally through network spawning. Car prefabs are spawned
 * and parked when the network manager raises HostStarted. Other prefabs are spawned through
 * DoSpawn, which waits for networking and spawns only on the server, and only if nothing has been
 * spawned yet. Awake registers network prefabs and subscribes to the host event; OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class SpawnPrefabAtStart : MonoBehaviour
{
	public GameObject m_Prefab;
	public bool m_NetworkSpawn;
	public GameObject m_Spawned;

	private IEnumerator SpawnIfServer()
	{
		// wait until the server is up and running
		while(!(NetworkServer.active || NetworkClient.active))
		{
			// Polls every 0.1 s until either a server or a client is active.
			yield return new WaitForSeconds(0.1f);
		}
		
		// A client that is not also the server spawns nothing.
		if(NetworkServer.active)
		{
			if(m_Spawned == null)
			{
				SpawnPrefab();
			}
		}
	}

	private void SpawnPrefab()
	{
		GameObject clone = Instantiate(m_Prefab, transform.position, transform.rotation) as GameObject;
		m_Spawned = clone;
		if(clone.GetComponent<CarAI>() != null)
		{
			clone.GetComponent<CarAI>().SetParked();
		}

		if(m_NetworkSpawn) 
		{
			SrNetworkManager.Spawn(clone);
		}
	}

	private void OnStartHost(bool started)
	{
		// Car prefabs spawn here on each HostStarted call with started set to true, without
		// checking m_Spawned.
		if(m_Prefab != null && m_Prefab.GetComponent<CarAI>() != null)
		{
			if(started)
			{
				SpawnPrefab();
			}
		}
	}

	public void DoSpawn()
	{
		// Car prefabs are excluded because they are spawned through OnStartHost instead.
		if(m_Prefab != null && m_Prefab.GetComponent<CarAI>() == null)
		{
			StartCoroutine(SpawnIfServer());
		}
	}
	
	void Start()
	{
	}
	
	void Update ()
	{
	}

	void Awake()
	{
		if(m_Prefab != null && m_Prefab.GetComponent<NetworkIdentity>() != null)
		{
			SrNetworkManager.RegisterPrefab(m_Prefab);
		}

		SrNetworkManager netManager = Manager.GetNetworkManager();
		netManager.HostStarted += OnStartHost;
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped while the application is quitting.
		if(Manager.ApplicationQuitting == false)
		{
			SrNetworkManager netManager = Manager.GetNetworkManager();
			netManager.HostStarted -= OnStartHost;
		}

	}
}
