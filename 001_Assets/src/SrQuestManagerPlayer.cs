/*
 * Sends quest actions over the network: a client sends an info purchase to the server by its
 * quest-bit ID, and the server side broadcasts quest completion to every client.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class SrQuestManagerPlayer : NetworkBehaviour
{
    public void PurchaseInfo(QPurchaseInfo p)
    {
        CallCmdPurchaseInfo(p.m_ID);
    }

    [Command]
    public void CmdPurchaseInfo(int id)
    {
        // The ID is resolved on the server, and IDs that don't resolve to a QPurchaseInfo are
        // ignored.
        var info = Manager.GetQuestManager().GetQuestBit(id) as QPurchaseInfo;
        if (info != null)
        {
            info.PurchaseInfo();
        }
    }

    public void CompleteQuest(int id)
    {
        if (!SrNetworkManager.RemoteClient)
        {
            CallRpcCompleteQuest(id);
        }
    }

    [ClientRpc]
    public void RpcCompleteQuest(int id)
    {
        // Clients without a quest manager or without this element ignore the RPC.
        if (QuestManager.Get() != null && QuestManager.Get().GetQuestElement(id) != null)
        {
            QuestManager.Get().GetQuestElement(id).Completed();
        }
    }
}
