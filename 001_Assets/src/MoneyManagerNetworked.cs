using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Multiplayer;

/// <summary>
/// Networked companion that carries funds and siphon total from the host to clients as synced
/// variables.
/// </summary>
public class MoneyManagerNetworked : NetworkBehaviour {

    [SyncVar(hook = "OnAmountChange")]
    float m_CurrentPlayerAmount;

    [SyncVar(hook = "OnBankSiphonTotalChange")]
    float m_CurrentBankSiphonTotal;

	// Use this for initialization
	void Start () 
    {
        // Registers itself with the local manager on every peer, host or client.
        Manager.GetMoneyManager().AssignMoneyManagerNetworkedObj(this);
	}

    void OnAmountChange(float amount)
    {
        // Marks which hook is running while the change is applied, then clears it.
        SRNetworkConnection.ms_ProcessingHook = "MM::OnAmountChange";

        Networkm_CurrentPlayerAmount = amount;
        Manager.GetMoneyManager().DoSetCurrentFunds(m_CurrentPlayerAmount);

        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    public void SetCurrentFunds(float funds)
    {
        // Only the synced variable changes here; the local manager is updated by the hook.
        Networkm_CurrentPlayerAmount = funds;
    }
   
    void OnBankSiphonTotalChange(float amount)
    {
        SRNetworkConnection.ms_ProcessingHook = "MM::OnBankSiphonTotalChange";

        Networkm_CurrentBankSiphonTotal = amount;
        Manager.GetMoneyManager().DoSetBankSiphonTotal(m_CurrentBankSiphonTotal);

        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    public void SetBankSiphonTotal(float amount)
    {
        Networkm_CurrentBankSiphonTotal = amount;
    }

    /// <summary>
    /// Offset the current funds allocated to the player
    /// </summary>
    /// <param name="_offset">How much the player's bank balance is changing by</param>
    /// <param name="instantUpdateUI">Show the floating funds text straight away</param>
    public void OffsetFunds(float _offset, bool instantUpdateUI = true, bool forceServerCommand = false)
    {
        // Sent through the local player object, so the change reaches the host from whichever peer
        // started it.
        Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().OffsetFunds(_offset, instantUpdateUI, forceServerCommand);
    }

    public float Networkm_CurrentPlayerAmount
    {
        get { return m_CurrentPlayerAmount; }
        set
        {
            // On a host the local client gets no deserialize call, so the hook is run here; the
            // guard stops the hook's own write back to this property from recursing.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnAmountChange(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref m_CurrentPlayerAmount, 1u);
        }
    }

    public float Networkm_CurrentBankSiphonTotal
    {
        get { return m_CurrentBankSiphonTotal; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnBankSiphonTotalChange(value);
                syncVarHookGuard = false;
            }
            SetSyncVar(value, ref m_CurrentBankSiphonTotal, 2u);
        }
    }

    /// <summary>
    /// A full send writes both values with no mask; a delta send writes the dirty mask, then the
    /// values whose bits are set, in the order OnDeserialize reads them.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        uint bits = forceAll ? 3u : syncVarDirtyBits;
        if (!forceAll)
        {
            writer.WritePackedUInt32(bits);
        }
        if ((bits & 1u) != 0u)
        {
            writer.Write(m_CurrentPlayerAmount);
        }
        if ((bits & 2u) != 0u)
        {
            writer.Write(m_CurrentBankSiphonTotal);
        }
        return bits != 0u;
    }

    /// <summary>
    /// The hooks apply the values to the local manager, also those of the initial state, so a
    /// client that joins shows the host's funds at once.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        uint bits = initialState ? 3u : reader.ReadPackedUInt32();
        if ((bits & 1u) != 0u)
        {
            OnAmountChange(reader.ReadSingle());
        }
        if ((bits & 2u) != 0u)
        {
            OnBankSiphonTotalChange(reader.ReadSingle());
        }
    }
}
