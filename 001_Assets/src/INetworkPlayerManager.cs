/*
 * Tracks connected players and who owns or controls each agent class, and handles kicking. It
 * raises Actions when players are added, become ready, are removed or change name. GetLocalPlayer
 * and ReadyPlayers return the concrete SrGamePlayer, while the other lists use IGamePlayer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public interface INetworkPlayerManager
{
    SrGamePlayer GetLocalPlayer();
    List<IGamePlayer> AllPlayers { get; }
    List<IGamePlayer> RemotePlayers { get; }
    Action AiControllerChanged { get; set; }
    Action<IGamePlayer> ReadyPlayerAdded { get; set; }
    Action<IGamePlayer> PlayerRemoved { get; set; }
    Action<IGamePlayer> PlayerAdded { get; set; }
    IList<SrGamePlayer> ReadyPlayers { get; }
    Action PlayerNameChanged { get; set; }
    void KickPlayer(NetworkInstanceId _kicker, IGamePlayer _kicked);
    IGamePlayer GetOwner(AgentAI.AgentClass _agentClass);
    IGamePlayer GetController(AgentAI.AgentClass _agentClass);
    bool HasKickAuthority(IGamePlayer _kickerPlayer);
    void KickAll();
    void CycleAgentOwners(List<AgentAI> _selectedAgents);
    IGamePlayer GetDefaultController();
    void AutoKick();
    void KickUnReadyPlayers();
    void SetOwner(AgentAI.AgentClass _agentClass, SrGamePlayer _srGamePlayer);
}
