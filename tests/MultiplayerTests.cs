using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests : GameTest
{
    public override void Dispose()
    {
        base.Dispose();
        // A player joining pauses the AI and the teleport dumps for a while of level time, which starts again.
        AIEntity.ms_PauseForNewConnection = 0f;
        AIEntity.ms_NextTeleportDump = 10f;
    }

    static SrNetworkManager Network => Manager.GetNetworkManager();

    [Fact]
    public void AHostedLanGameIsBroadcastAndARemotePlayerKickedByTheHostLeavesThePlayersList()
    {
        Scenes.Runner = GameRunner.GameType.MpLanHost;
        int frames = Scenes.Run(3000, PlayerUp);
        Assert.True(PlayerUp(), "no hosted game with its local player after " + frames + " frames");

        // A listener on the LAN given what the host broadcasts lists the game.
        NetworkDiscovery broadcast = UnityEngine.Object.FindObjectsOfType<NetworkDiscovery>().Single(d => d.isServer);
        IGameDiscoveryService lan = Network.GetGameDiscoveryService(GameDiscoveryServiceType.SimpleLan);
        List<IGameMatch> listed = new List<IGameMatch>();
        lan.GameServerFound = listed.Add;
        ((NetworkDiscovery)lan).OnReceivedBroadcast("127.0.0.1", broadcast.broadcastData);
        Assert.Equal(DebugOptions.GetUser().m_MPServerName, listed.Single().GetServerName());

        // A remote player's server end, as the engine makes it on accepting the connection and on its messages.
        NetworkConnection remote = new NetworkConnection();
        remote.Initialize("127.0.0.1", 0, 1, null);
        Assert.True(NetworkServer.AddExternalConnection(remote));
        Network.OnServerReady(remote);
        Network.OnServerAddPlayer(remote, 0);
        Assert.Single(Network.PlayerManager.RemotePlayers);

        // The host kicks the player from its row of the players list, and confirms in the message box.
        Manager.GetUIManager().ShowPlayersUi();
        Frames(2);
        Click(Manager.GetUIManager().m_PlayersUi.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text.Contains("MP_KICK")));
        Frames(2);
        Click(UnityEngine.Object.FindObjectOfType<InputBoxUi>().OkButton);
        Frames(2);
        Assert.Empty(Network.PlayerManager.RemotePlayers);
        Assert.DoesNotContain(remote, NetworkServer.connections);
    }

    [Fact]
    public void ThePlayerNameOnTheCommandLineNamesTheLocalPlayerAndTheNetworkLogLevelIsTaken()
    {
        Utils.AddCommandLineArgs("+player_name Bob -net_log_level Error");
        try
        {
            Scenes.Runner = GameRunner.GameType.SinglePlayer;
            int frames = Scenes.Run(3000, PlayerUp);
            Assert.True(PlayerUp(), "no hosted game with its local player after " + frames + " frames");
            Assert.Equal("Bob", Manager.LocalPlayer.PlayerName);
            Assert.Equal(LogFilter.FilterLevel.Error, Network.logLevel);
        }
        finally
        {
            LogFilter.currentLogLevel = (int)LogFilter.FilterLevel.Info;
            // The added switches are static: put them back for the other tests.
            ((List<string>)typeof(Utils).GetField("ms_ExtraCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
    }

    [Fact]
    public void ARelayHostsGameIsListedOnItsOwnServerListsInternetScope()
    {
        // The relay match is made, and the game goes on, once the relay's ping times out (five seconds of real time).
        Scenes.Runner = GameRunner.GameType.MpRsHost;
        int frames = Scenes.Run(200000, PlayerUp);
        Assert.True(PlayerUp(), "no hosted game with its local player after " + frames + " frames");

        // The host opens the server list, on its Internet scope.
        Manager.GetUIManager().DoShowMainMenu(true);
        Menu.ShowLoginPanel();
        Menu.UserLoginUi.ShowGameServerPanel();
        NonScrollListUi rows = Menu.UserLoginUi.GameServerPanelUi.ServerListUi;
        Assert.True(Until(() => rows.Count() > 0), "no row");
        Assert.Equal(DebugOptions.GetUser().m_MPServerName, rows.GetElement(0).GetComponentInChildren<Text>().text);
        Assert.Empty(Thrown());
    }

    // A client that joins while an agent uses a terminal is sent the agent's interaction (the RPC that recreates it)
    // as under way at the terminal's first point: the client starts it there too, the agent holding that point.
    [Fact]
    public void AClientSentAnInteractionUnderWayStartsItAtTheServersPoint()
    {
        AgentAI agent = StartWithTheLevel(null, a => a.m_Stack.IsEmpty());
        BasicInteractable terminal = Place("DataTerminal", agent.transform.position + Vector3.forward,
            t => Point(t.GetComponent<BasicInteractable>(), agent.transform.position), typeof(UID), typeof(BasicInteractable), typeof(InformationTerminal)).GetComponent<BasicInteractable>();
        Scenes.Frame();

        // This process as a client, no longer the server, receiving the server's RPC as its handler does.
        NetworkServer.Shutdown();
        StateBasicInteraction bi = new StateBasicInteraction(agent.transform, terminal, false, MoveType.RUN, null, false);
        new StateBasicInteraction.NetworkData
        {
            m_State = StateBasicInteraction.InteractionState.interacting, m_DataIndex = 0, m_LocalRand = 0.5f,
            m_TimeInteractionStarted = Manager.GameTime, m_TimeInteractionStartedSetByServer = true, m_InteractionTimeMax = 10f,
        }.UpdateBI(bi);
        Assert.Same(agent, terminal.m_InteractionData[0].m_AIEntity);
        Assert.Empty(Thrown());
    }
}
