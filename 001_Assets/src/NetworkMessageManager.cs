/*
 * Mirrors the server message manager's delivered messages to clients through a synced list. On the
 * server, state-change events set a dirty flag, and the next Update rewrites the synced list from
 * the delivered messages. On remote clients, list callbacks set the same flag, and the next Update
 * pushes the synced list into the local message manager. The flag batches many changes into one
 * pass per frame.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

[NetworkSettings(channel = 0)]
public class NetworkMessageManager : NetworkBehaviour
{
	protected bool m_Dirty;

	protected GameMessageSyncList m_GameMessageSyncList = new GameMessageSyncList();

	//
	// Properties
	//
	private static MessageManager MessageManager	{ get { return Manager.GetMessageManager(); } }

	//
	// MonoBehaviour Functions
	//
	public override void OnStartServer()
	{
		base.OnStartServer();
		
		MessageManager messageManager					= Manager.GetMessageManager();
		messageManager.OnStateChange					+= OnMessageManagerStateChange;

		SetDirty();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

		if (!isServer)
		{
			m_GameMessageSyncList.Callback				+= OnMessagesSynced;
			SetDirty();
		}
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped during quit and when no server is active, since only
		// OnStartServer subscribed.
		if (  !Manager.ApplicationQuitting 
			&& NetworkServer.active)
		{ 
			MessageManager messageManager				= MessageManager;
			messageManager.OnStateChange				-= OnMessageManagerStateChange;
	    }
	}

	//
	// Unity Update mechanic
	//
	void Update()
	{
		UpdateDirtyClient();
		UpdateDirtyServer();
	}

	void UpdateDirtyServer()
	{
		if (isServer && m_Dirty)
		{
			FromList(MessageManager.GetDeliveredMessages());
			m_Dirty	= false;
		}
	}

	public void FromList(System.Collections.Generic.IList<GameMessageData> _source)
	{
		for (int elementIdx = 0; elementIdx < _source.Count; elementIdx++)
		{
			GameMessageDataSync comparison	= GameMessageDataSync.ValueOf(_source[elementIdx]);

			// Indexes past the current end are appended, and existing slots are written only when
			// unequal. Surplus entries are trimmed below: with 5 synced entries and a source of 3,
			// two are removed from the end.
			if (elementIdx > (m_GameMessageSyncList.Count-1))
			{
				m_GameMessageSyncList.Add(comparison);
			}
			else if (!m_GameMessageSyncList[elementIdx].Equals(comparison))
			{
				m_GameMessageSyncList[elementIdx]		= comparison;
			}
		}

		while (m_GameMessageSyncList.Count > _source.Count)
		{
			m_GameMessageSyncList.RemoveAt(m_GameMessageSyncList.Count-1);
		}
	}

	void UpdateDirtyClient()
	{
		if (!isServer && m_Dirty)
		{
			UpdateClientMessageManager();
			m_Dirty = false;
		}
	}

	//
	// General Functions
	//
	void OnMessagesSynced(GameMessageSyncList.Operation op, int itemindex)
	{
		SetDirty();
	}

	void SetDirty()
	{
		m_Dirty	= true;
	}
	
	void OnMessageManagerStateChange()
	{
		SetDirty();
	}

	[Client]
	void UpdateClientMessageManager()
	{
		if(!isServer)
		{
			MessageManager.FromList(m_GameMessageSyncList);
		}
	}
}
