using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Xunit;

[Collection("Engine")]
public class MultiplayerTests : IDisposable
{
    public MultiplayerTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        // A player joining pauses the AI and the teleport dumps for a while of level time, which starts again.
        AIEntity.ms_PauseForNewConnection = 0f;
        AIEntity.ms_NextTeleportDump = 10f;
        Scenes.Runner = null;
        EngineLoop.Reset();
        NetworkServer.Reset();
        StartTests.DropHandlersOfDestroyedObjects();
    }

    static SrNetworkManager Network => Manager.GetNetworkManager();

    static bool PlayerUp() => Manager.Exists() && Manager.ptr.GameInProgress && Manager.LocalPlayer != null && Manager.LocalPlayer.IsReady();

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Scenes.Frame();
    }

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
        IGamePlayer player = Network.PlayerManager.RemotePlayers.Single();

        // The players list has no rows yet in the host's scene: the kick goes through the game's own call behind
        // a row's kick button, confirmed in its message box.
        Manager.Get().DoKickPlayer(player);
        Frames(2);
        InputBoxUi box = UnityEngine.Object.FindObjectOfType<InputBoxUi>();
        box.OkButton.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Frames(2);
        Assert.Empty(Network.PlayerManager.RemotePlayers);
        Assert.DoesNotContain(remote, NetworkServer.connections);
    }

    [Fact]
    public void FundsChangeOnTheHostWhenAQuestGivesCashAndWhenAnItemIsBought()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        int frames = Scenes.Run(3000, PlayerUp);
        Assert.True(PlayerUp(), "no hosted game with its local player after " + frames + " frames");
        MoneyManager money = Manager.GetMoneyManager();
        float funds = money.GetCurrentFunds();

        // A quest's reward step, switched on as the quest reaches it.
        GameObject reward = new GameObject("Reward");
        reward.SetActive(false);
        reward.AddComponent<QGiveCash>().m_Cash = 5000f;
        reward.SetActive(true);
        Assert.Equal(funds + 5000f, money.GetCurrentFunds());

        ItemManager.ItemData item = new ItemManager.ItemData { m_ID = 900 };
        Manager.GetItemManager().GetAllItems().Add(item);
        Assert.True(Manager.GetItemManager().PurchaseItem(900));
        Assert.Equal(funds + 5000f - item.GetCost(), money.GetCurrentFunds());
    }

    [Fact]
    public void ThePlayerNameOnTheCommandLineNamesTheLocalPlayer()
    {
        Utils.AddCommandLineArgs("+player_name Bob");
        try
        {
            Scenes.Runner = GameRunner.GameType.SinglePlayer;
            int frames = Scenes.Run(3000, PlayerUp);
            Assert.True(PlayerUp(), "no hosted game with its local player after " + frames + " frames");
            Assert.Equal("Bob", Manager.LocalPlayer.PlayerName);
        }
        finally
        {
            // The added switches are static: put them back for the other tests.
            ((List<string>)typeof(Utils).GetField("ms_ExtraCommandLineArgs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
    }
}
