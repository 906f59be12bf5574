/*
 * Carries chat over UNet. The local player's SendChatMessage sends a command to the server, which
 * passes it on as a ClientRpc to each client, and there SRChat adds the line. Update keeps input
 * focus on the chat object while chatting and releases it otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class SRChatNetworkPlayer : NetworkBehaviour, SRChat.IChatNetworkPlayer
{
    public void SendChatMessage(string msg)
    {
        NetworkInstanceId id = GetPlayerID();

        // Nothing is sent if the local player's id is empty or this object has no NetworkIdentity.
        if (!id.IsEmpty() && GetComponent<NetworkIdentity>() != null)
        {
            CmdSendChatMessage(GetPlayerName(), msg, id);
        }
    }

    [Command]
    public void CmdSendChatMessage(string label, string msg, NetworkInstanceId id)
    {
        // Runs on the server; the ClientRpc call then runs on every client.
        RpcSendChatMessage(label, msg, id);
    }

    [ClientRpc]
    public void RpcSendChatMessage(string label, string msg, NetworkInstanceId playerID)
    {
        if (SRChat.Get() != null)
        {
            SRChat.Get().CreateChatElement(label, msg, IsCurrentPlayersMessage(playerID));
        }
    }

    private bool IsCurrentPlayersMessage(NetworkInstanceId id)
    {
        // The compare uses the receiving client's own local player, so only the sender's client
        // marks the line as its own.
        return id.Equals(GetPlayerID());
    }

    private string GetPlayerName()
    {
        IGamePlayer playerBase = gameObject.GetInterface<IGamePlayer>();
        if (playerBase != null)
        {
            return playerBase.PlayerName;
        }
        return string.Empty;
    }

    private NetworkInstanceId GetPlayerID()
    {
        return Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().netId;
    }

    private void Update()
    {
        InputControl ipc = Manager.GetInputControl();
        if (SRChat.IsChatting && !ipc.HasFocus(SRChat.Get().gameObject))
        {
            ipc.SetFocus(SRChat.Get().gameObject);
        }
        else if (!SRChat.IsChatting && ipc.HasFocus(SRChat.Get().gameObject))
        {
            ipc.LoseFocus(SRChat.Get().gameObject);
        }
    }
}
