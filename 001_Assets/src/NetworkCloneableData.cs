using System;
using UnityEngine.Networking;

public class NetworkCloneableData : NetworkBehaviour {
    /// <summary>
    /// The hook fires on clients when the server changes the value and raises
    /// OnClonableDataChanged.
    /// </summary>
    [SyncVar (hook = "OnCloneableDataSynced")] CloneableData._CloneableData m_CloneableData;

    // This should be called whenever any cloneable data is added
    public static Action< NetworkCloneableData > OnClonebleDataAdded { get; set; }
    public Action< NetworkCloneableData > OnClonableDataChanged { get; set; }
    public Action< NetworkCloneableData > OnClonableDataDestroyed { get; set; }

    public CloneableData._CloneableData Data {
        get {return m_CloneableData;}
        set {
            // Set as the generated sync-var setter would: on a host the local client gets no
            // deserialize call, so the hook is run here.
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                OnCloneableDataSynced( value );
                syncVarHookGuard = false;
            }
            SetSyncVar( value, ref m_CloneableData, 1u );
        }
    }

    void OnCloneableDataSynced( CloneableData._CloneableData _cloneableData ) {
        // Stored through Data, so that on a host the sync var is still marked dirty for the clients.
        Data = _cloneableData;
        OnClonableDataChanged.SafeInvoke( this );
    }

    /// <summary>
    /// Raised from Awake, so the static listener sees the object before any synced value has
    /// arrived.
    /// </summary>
    protected void Awake() {
        OnClonebleDataAdded.SafeInvoke( this );
    }

    /// <summary>
    /// Listeners are notified before base teardown runs, while the object is still intact.
    /// </summary>
    public override void OnNetworkDestroy() {
        OnClonableDataDestroyed.SafeInvoke( this );
        base.OnNetworkDestroy();
    }
}
