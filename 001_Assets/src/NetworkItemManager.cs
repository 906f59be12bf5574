/*
 * Keeps one networked item object per item id. On the server it listens to every local item's
 * change event, spawns the object for an id on its first change and pushes the new state into it.
 * On clients, each spawned object reports itself so it is parented and listed the same way. A
 * static instance links the objects' client start to this manager.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Net.Sockets; 
using UnityEngine.UI;
using System.Collections.Generic;

public class NetworkItemManager : NetworkBehaviour 
{
	public NetworkItemData m_NetworkItemDataPrefab;
	public List<NetworkItemData> m_NetworkItemDatas = new List<NetworkItemData>();
	private Transform m_NetworkItemDataParent;
	static NetworkItemManager m_Instance;

	static public NetworkItemManager Instance
	{
		get { return m_Instance; }
	}
	
	void Awake()
	{
		m_Instance = this;

		// The prefab must be registered so clients can instantiate the objects the server spawns.
		m_NetworkItemDataParent = transform.AddChild("NetworkItemDatas");
		SrNetworkManager.RegisterPrefab(m_NetworkItemDataPrefab.gameObject);
	}

	public List<NetworkItemData> AllNetworkItemDatas
	{
		get { return m_NetworkItemDatas; }
	}

	NetworkItemData GetNetworkItemData(int itemId)
	{
		// Linear search by id; null means no object has been spawned for that id yet.
		int index = AllNetworkItemDatas.FindIndex(x => x.ItemId == itemId);
		return index != -1 ? AllNetworkItemDatas[index] : null;
	}
	

	public override void OnStartServer()
	{
		RegisterListeners();
		base.OnStartServer();
	}
	
	void RegisterListeners()
	{
		foreach (var itemData in Manager.GetItemManager().GetAllItems())
		{
			itemData.ItemDataChanged += OnItemDataChanged;
		}
	}

	[ServerAttribute]
	void OnItemDataChanged(ItemManager.ItemData itemData)
	{
		NetworkItemData networkItemData = GetNetworkItemData(itemData.m_ID);
		if (networkItemData == null)
		{
			networkItemData = AddNetworkItemData(itemData.m_ID);
		}

		networkItemData.UpdateNetworkState(itemData);
	}
	
	void OnDestroy()
	{
		DeregisterListeners();

		m_Instance = null;
	}

	void DeregisterListeners()
	{
		foreach (var itemData in Manager.GetItemManager().GetAllItems())
		{
			itemData.ItemDataChanged -= OnItemDataChanged;
		}
	}

	NetworkItemData AddNetworkItemData(int itemId)
	{
		NetworkItemData networkItemData = (NetworkItemData)Instantiate(m_NetworkItemDataPrefab);
		networkItemData.transform.SetParent (m_NetworkItemDataParent);
		// The id is set before Spawn so the first state sent to clients already carries it.
		networkItemData.ItemId = (short)itemId;
		SrNetworkManager.Spawn(networkItemData.gameObject);
		AllNetworkItemDatas.Add(networkItemData);
		
		return networkItemData;
	}

	public override void OnStartClient()
	{
		base.OnStartClient();
	}

	public static void OnClientItemDataAdded(NetworkItemData networkItemData)
	{
		Instance.ItemDataAdded(networkItemData);
	}

	void ItemDataAdded(NetworkItemData networkItemData)
	{
		// On a host the server path has already added this object, so skipping it here avoids a
		// duplicate entry.
		if (!isServer)
		{
			networkItemData.transform.SetParent (m_NetworkItemDataParent);
			m_NetworkItemDatas.Add (networkItemData);
		}
	}
}
