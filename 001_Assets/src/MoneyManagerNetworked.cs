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

        m_CurrentPlayerAmount = amount;
        Manager.GetMoneyManager().DoSetCurrentFunds(m_CurrentPlayerAmount);

        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    public void SetCurrentFunds(float funds)
    {
        // Only the synced variable changes here; the local manager is updated by the hook.
        m_CurrentPlayerAmount = funds;
    }
   
    void OnBankSiphonTotalChange(float amount)
    {
        SRNetworkConnection.ms_ProcessingHook = "MM::OnBankSiphonTotalChange";

        m_CurrentBankSiphonTotal = amount;
        Manager.GetMoneyManager().DoSetBankSiphonTotal(m_CurrentBankSiphonTotal);

        SRNetworkConnection.ms_ProcessingHook = string.Empty;
    }

    public void SetBankSiphonTotal(float amount)
    {
        m_CurrentBankSiphonTotal = amount;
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
}
