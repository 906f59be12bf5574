/*
 * Keeps each progression entry's current value in a synced float list, in the same order as the
 * progression manager's data. The server fills the list once at start and then updates single
 * slots when the progression manager reports a change. Remote clients copy the whole list into
 * local data on start and on every list callback. A single instance is exposed through Get; it is
 * assigned in Awake and released on destroy.
 */
using UnityEngine.Networking;
using UnityEngine;

[NetworkSettings(channel = 0)]
public partial class NetworkProgressionManager : NetworkBehaviour
{
	private static NetworkProgressionManager _instance;

	protected SyncListFloat	m_ProgressionValuesSynced	= new SyncListFloat();

	//
	// Static Functions
	//
	public static NetworkProgressionManager Get()
	{
		return _instance;
	}
	
	//
	// MonoBehaviour Functions
	//
	void Awake()
	{
		MonoBehaviourExtensions.AssignSingletonRef(this, ref _instance);
	}

	void OnDestroy()
	{
		DeregisterListeners();
		MonoBehaviourExtensions.ReleaseSingletonRef(this, ref _instance);
	}

	//
	// General Functions
	//
	void DeregisterListeners()
	{
		if (!Manager.ApplicationQuitting)
		{
			Manager.GetProgressionManager().OnProgressDataChanged 	-= OnProgressDataChanged;
		}
	}
	
	public override void OnNetworkDestroy()
	{
		DeregisterListeners();
	}
	
	public override void OnStartServer()
	{
 		// The list is filled before subscribing, so the change handler's indexed write finds its
 		// slot already present.
 		LocalToSync();
		Manager.GetProgressionManager().OnProgressDataChanged			+= OnProgressDataChanged;
        base.OnStartServer();
	}

    void LocalToSync()
	{
		ProgressionManager pm = Manager.GetProgressionManager();
		foreach(ProgressionManager.ProgressionDataElement entry in pm.m_ProgressionData)
		{
			m_ProgressionValuesSynced.Add(entry.m_CurrentValue);
		}
    }

    void SyncToLocal()
	{
		ProgressionManager pm = Manager.GetProgressionManager();
		for(int dataEntry = 0; dataEntry < m_ProgressionValuesSynced.Count; dataEntry++)
		{
			float syncedEntry = m_ProgressionValuesSynced[dataEntry];
			// Entries are matched by position, not ID, so local data needs at least as many
			// entries as the synced list.
			pm.m_ProgressionData[dataEntry].m_CurrentValue = syncedEntry;
		}
	}

	void OnSyncDataChanged(SyncListFloat.Operation op, int itemIndex)
	{
		SyncToLocal();
	}

	public override void OnStartClient()
	{
		base.OnStartClient();

        if (!isServer)
		{
			m_ProgressionValuesSynced.Callback	+= OnSyncDataChanged;
			SyncToLocal();
		}
	}

	void OnProgressDataChanged(int id)
	{
		if(!SrNetworkManager.RemoteClient)
		{
			// FindIndex yields -1 when no entry has this ID.
			int index			= Manager.GetProgressionManager().m_ProgressionData.FindIndex(pd => pd.m_ID == id);
			m_ProgressionValuesSynced[index]	= Manager.GetProgressionManager().m_ProgressionData[index].m_CurrentValue;
		}
	}
}
