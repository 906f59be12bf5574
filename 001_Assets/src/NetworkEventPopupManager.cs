/*
 * Singleton NetworkBehaviour that shows game events as popups. Each ClientRpc method runs on
 * clients, looks up item or quest data through Manager, and posts a localized message to the event
 * popup UI, some with a command that opens a screen. ClientCloneAppliedEvent decides whether the
 * clone message is broadcast to all clients or shown only locally.
 */
using UnityEngine.Networking;

public partial class NetworkEventPopupManager : NetworkBehaviour
{
    private static NetworkEventPopupManager _instance;

    /// <summary>
    /// Returns whatever reference Awake registered and OnDestroy released through the singleton
    /// helpers.
    /// </summary>
    public static NetworkEventPopupManager Get() { return _instance; }


    void Awake()
    {
        MonoBehaviourExtensions.AssignSingletonRef(this, ref _instance);
    }

    void OnDestroy()
    {
        MonoBehaviourExtensions.ReleaseSingletonRef(this, ref _instance);
    }

    #region Client Events

    public void ClientCloneAppliedEvent(AgentAI.AgentClass agentClass)
    {
        // On the server, the RPC sends the message to every client, including a host's own client.
        // Elsewhere, the message appears only on this machine.
        if (isServer)
        {
            RpcCloneAppliedEvent(agentClass);
        }
        else
        {
            CloneAppliedEvent(agentClass);
        }
    }

    #endregion



    #region Commands and RPC's

    static void CloneAppliedEvent(AgentAI.AgentClass agentClass)
    {
        // The localized text is used as a format string, and the agent class name is placed into
        // it.
        Manager.GetUIManager().GetEventPopUpUi().AddMessage(string.Format(TextManager.GetLoc("CLONE_APPLIED", true, false), AgentAI.AgentClassName(agentClass)), null, null, 50f, false);
    }

    [ClientRpc]
    public void RpcBluePrintAwardedEvent(int itemId)
    {
        ItemManager.ItemData id = Manager.GetItemManager().GetItemData(itemId);
        // The item's localized name is appended after the localized prefix, and the popup carries
        // the ShowWeapons command.
        Manager.GetUIManager().GetEventPopUpUi().AddMessage(TextManager.GetLoc("BLUEPRINT_FOUND", true, false) + id.m_LocName, Manager.ManagerCommands.ShowWeapons, null, 50f, false);
    }

    [ClientRpc]
    public void RpcPrototypeAwardedEvent(int itemId)
    {
        ItemManager.ItemData id = Manager.GetItemManager().GetItemData(itemId);
        Manager.GetUIManager().GetEventPopUpUi().AddMessage(TextManager.GetLoc("PROTOTYPE_FOUND", true, false) + id.m_LocName, Manager.ManagerCommands.ShowResearch, null, 50f, false);
    }

    [ClientRpc]
    public void RpcResearchCompleteEvent(int itemId)
    {
        ItemManager.ItemData itemData = Manager.GetItemManager().GetItemData(itemId);
        // This is the only popup here that passes true as the last argument, and it is also the
        // only one that plays a notification sound.
        Manager.GetUIManager().GetEventPopUpUi().AddMessage(string.Format(TextManager.GetLoc("RESEARCH_COMPLETE_MSG", true, false), itemData.m_LocName), Manager.ManagerCommands.ShowResearch, null, 50f, true);
        Manager.GetAudioManager().Play(Manager.GetAudioManager().m_NotificationResearchComplete);
    }

    [ClientRpc]
    protected void RpcCloneAppliedEvent(AgentAI.AgentClass agentClass)
    {
        CloneAppliedEvent(agentClass);
    }

    [ClientRpc]
    public void RpcGenericEventMessage(string text)
    {
        Manager.GetUIManager().GetEventPopUpUi().AddMessage(text, null, null, 50f, false);
    }

    [ClientRpc]
    public void RpcQuestBroadcastMessageEvent(int questBitID)
    {
        var questBit = Manager.GetQuestManager().GetQuestBit(questBitID);
        // The is check is false for null and for other quest-bit types, so an unknown id or a
        // different bit type is ignored without any message.
        if(questBit is QBroadcastMessage)
        {
            var broadcastMessage = questBit as QBroadcastMessage;
            broadcastMessage.DoBroadcastMessage();
        }
    }

    #endregion
}
