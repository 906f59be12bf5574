/*
 * Keeps every door's state in step between server and clients. Door events are hooked in the
 * static constructor, so scene doors are tracked in a static list and doors whose state changes
 * are queued. Each frame the server writes the queued doors' states into a synced list keyed by
 * SNID, holding only states that differ from Door.DefaultState. Remote clients re-apply the synced
 * state to every known door whenever that list changes, using the default for doors with no entry.
 */
using System;
using System.Collections.Generic;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(channel = 0, sendInterval = 0.3f)]
public partial class NetworkDoorManager : NetworkBehaviour
{
	/// <summary>
	/// Pairs a door's SNID with its state so entries in the synced list can be matched back to a
	/// door.
	/// </summary>
	public struct DoorIdState
	{
		public long m_DoorSnid;
		public DoorState m_DoorState;

		public DoorIdState(DoorState _doorState, long _doorSnid)
		{
			State = _doorState;
			DoorSnid = _doorSnid;
		}

		public DoorState State
		{
			get { return m_DoorState; }
			set { m_DoorState = value;}
		}

		public long DoorSnid
		{
			get { return m_DoorSnid; }
			set { m_DoorSnid = value; }
		}

		public static DoorIdState ValueOf(Door _door)
		{
			return new DoorIdState(_door.State, _door.SNID);
		}
	};

	public class DoorStateSyncListStruct : SyncListStruct<DoorIdState>
	{
	}

    /// <summary>
    /// A door with no entry here is taken to be in Door.DefaultState, so only doors that differ
    /// from the default take space in the list.
    /// </summary>
    protected DoorStateSyncListStruct m_DoorStates = new DoorStateSyncListStruct();

	private static readonly List<Door> Doors = new List<Door>();
    private static NetworkDoorManager _instance;

    /// <summary>
    /// Static so the static door event handlers can fill it before any manager instance exists;
    /// AddUnique keeps a door only once however often it is dirtied.
    /// </summary>
    protected static List<Door> m_DirtyDoors = new List<Door>();

    static NetworkDoorManager()
    {
        // Subscribing at class level means doors that wake before the manager's Awake are still
        // recorded.
        Door.DoorStateDirty += OnDoorStateDirty;
        Door.DoorAwake += OnDoorAwake;
        Door.DoorDestroy += OnDoorDestroy;
    }

    // Runs before the first scene loads, which makes the static constructor run before any door wakes.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void HookDoorEvents()
    {
    }

    public static void AddDoor(Door _door)
    {
        Doors.Add(_door);
    }

    public static void RemoveDoor(Door _door)
    {
        Doors.Remove(_door);
    }


    public static NetworkDoorManager Get()
    {
        return _instance;
    }

    void Awake()
    {
        this.AssignSingletonRef(ref _instance);
    }

    private static void OnDoorStateDirty(Door _door)
    {
        // Events raised outside play mode are ignored, so editor-time doors are not tracked or
        // queued.
        if(Application.isPlaying)
            m_DirtyDoors.AddUnique(_door);
    }

    private static void OnDoorDestroy(Door _door)
    {
        if (Application.isPlaying)
            RemoveDoor(_door);
    }

    private static void OnDoorAwake(Door _door)
    {
        if (Application.isPlaying)
            AddDoor(_door);
    }

    void OnDestroy()
    {
        this.ReleaseSingletonRef(ref _instance);
    }

    public override void OnStartServer()
    {
        ServerInitDoorStates();
        Debug.LogFormat("{0} doors added {1} door states added", Doors.Count, m_DoorStates.Count);

        base.OnStartServer();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (SrNetworkManager.RemoteClient)
        {
            // Only when SrNetworkManager.RemoteClient is true does the client listen for list
            // changes, and it applies the current list at once so doors match the state received
            // on joining.
            m_DoorStates.Callback += OnDoorStatesChanged;

            UpdateClientDoorStates();
        }
    }

    [Server]
    private void ServerInitDoorStates()
    {
        foreach (var door in Doors)
        {
            UpdateServerDoorState(door);
        }
    }

    protected int GetDoorStateIndex(Door _door)
    {
        return m_DoorStates.FindIndex(_doorState => _doorState.DoorSnid == _door.SNID);
    }

    private DoorState GetSyncedDoorState(Door _door)
    {
        int index = GetDoorStateIndex(_door);
        // An absent entry stands for the default state, matching how UpdateServerDoorState drops
        // default doors from the list.
        if (index == -1)
        {
            return Door.DefaultState;
        }

        return m_DoorStates[index].State;
    }

    [Server]
    public void UpdateServerDoorState(Door _door)
    {
        var syncedDoorState = GetSyncedDoorState(_door);
		// A default-state door with no entry gives Door.DefaultState here, equals its own state,
		// and returns without touching the list.
		if (syncedDoorState.Equals(_door.State))
		{
			// No changes to door state so no further actions required by the server.
			return;
		}

		if (DebugOptions.ms_DebugNetEnabled)
		{
			Debug.LogFormat("Updating server Door({0}): {1}", _door.SNID, syncedDoorState.FormatDeltaProps(_door.State));
		}

        if (_door.HasDefaultState())
        {
            // A door back at its default state has its entry removed rather than stored.
            m_DoorStates.RemoveAll(_doorState => _doorState.DoorSnid == _door.SNID);
        }
        else
        {
            int index = GetDoorStateIndex(_door);
            if (index == -1)
            {
                m_DoorStates.Add(DoorIdState.ValueOf(_door));
            }
            else if(!m_DoorStates[index].State.Equals(_door.State))
            {
                m_DoorStates[index] = DoorIdState.ValueOf(_door);
            }
        }
    }

    public Door GetDoor(long _doorSnid)
    {
        return Doors.Find(_door => _door.SNID == _doorSnid);
    }

    private void UpdateClientDoorStates()
    {
        foreach (var door in Doors)
        {
            DoorState doorState = GetSyncedDoorState(door);            
            door.OnDoorStateSynced(doorState);            
        }
    }

    private void OnDoorStatesChanged(SyncList<DoorIdState>.Operation op, int itemIndex)
    {
        // Any list operation, whatever its index, triggers a full pass over every registered door.
        UpdateClientDoorStates();
    }

    void Update()
    {
        if (isServer)
        {            
            UpdateDirtyDoors();
        }
    }

    [Server]
    private void UpdateDirtyDoors()
    {
        foreach (var door in m_DirtyDoors)
        {
            UpdateServerDoorState(door);
        }
        // Cleared only after the loop, so each queued door is written to the list once per frame.
        m_DirtyDoors.Clear();
    }
}
