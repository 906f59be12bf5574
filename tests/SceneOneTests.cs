using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SceneOneTests : IDisposable
{
    public SceneOneTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EndGame();
    }

    internal static void EndGame()
    {
        Scenes.Runner = null;
        EngineLoop.Reset();
        UnityEngine.Networking.NetworkServer.Reset();
        StartTests.DropHandlersOfDestroyedObjects();
    }

    // What a level holds besides scene 1's managers: an active relay beacon with its spawn points, and a point that
    // spawns a civilian at the start of a game.
    internal static RelayBeacon PlaceLevel()
    {
        GameObject go = new GameObject("RelayBeacon");
        go.SetActive(false);
        go.transform.position = new Vector3(10f, 0f, 10f);
        go.AddComponent<UID>();
        RelayBeacon beacon = go.AddComponent<RelayBeacon>();
        beacon.m_StartActivated = true;
        beacon.m_InactiveMesh = new GameObject("InactiveMesh").transform;
        beacon.m_ActiveMesh = new GameObject("ActiveMesh").transform;
        beacon.m_Animation = go.AddComponent<Animation>();
        beacon.m_SpawnPoints = new Transform[3];
        for (int i = 0; i < beacon.m_SpawnPoints.Length; i++)
        {
            beacon.m_SpawnPoints[i] = new GameObject("SpawnPoint").transform;
            beacon.m_SpawnPoints[i].SetParent(go.transform, false);
            beacon.m_SpawnPoints[i].localPosition = new Vector3(i * 2f, 0f, 2f);
        }
        go.SetActive(true);
        SpawnPrefabAtStart civilian = new GameObject("CivilianSpawn").AddComponent<SpawnPrefabAtStart>();
        civilian.m_Prefab = Manager.GetAIWorld().m_CivTemplate[0].gameObject;
        civilian.m_NetworkSpawn = true;
        return beacon;
    }

    [Theory]
    [InlineData(GameRunner.GameType.SinglePlayer)]
    [InlineData(GameRunner.GameType.MpLanHost)]
    public void ANewGameSpawnsEachOwnedAgentOnceAtTheBeaconWhereItStandsIdle(GameRunner.GameType _game)
    {
        Scenes.Runner = _game;
        RelayBeacon beacon = null;
        int idleFrames = 0;
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Scenes.Run(3000, () =>
            {
                if (beacon == null && Manager.Exists())
                    beacon = PlaceLevel();
                return AgentAI.GetAgents().Count > 0 && ++idleFrames > 120;
            });
        }
        finally
        {
            Console.SetOut(console);
        }
        AgentAI.AgentClass[] owned = Manager.LocalPlayer.GetOwnedAgents();
        Assert.Equal(_game == GameRunner.GameType.SinglePlayer ? 1 : 4, owned.Length);
        AgentAI[] agents = UnityEngine.Object.FindObjectsOfType<AgentAI>();
        Assert.Equal(owned.OrderBy(c => c), agents.Select(a => a.GetClass()).OrderBy(c => c));
        foreach (AgentAI agent in agents)
        {
            Assert.Contains(agent.transform.position, beacon.m_SpawnPoints.Select(p => p.position));
            Assert.True(agent.m_Stack.IsEmpty() && agent.m_Wardrobe.IsBuilt() && agent.m_Health.is_concious);
        }
        // A civilian falls back to wandering the civilians' graph; an agent waits for orders with an empty stack.
        Assert.NotNull(Assert.Single(UnityEngine.Object.FindObjectsOfType<CivilianAI>()).m_Stack.Find<StatePatrolGraph>());
        // Nothing thrown; a first run's missing options file is a caught, expected error.
        Assert.DoesNotContain(log.ToString().Split('\n'), line => line.StartsWith("Exception:"));
    }
}
