using System.Linq;
using UnityEngine;
using Xunit;

public class SceneOneTests : GameTest
{
    [Theory]
    [InlineData(GameRunner.GameType.SinglePlayer)]
    [InlineData(GameRunner.GameType.MpLanHost)]
    public void ANewGameSpawnsEachOwnedAgentOnceAtTheBeaconWhereItStandsIdle(GameRunner.GameType _game)
    {
        Scenes.Runner = _game;
        RelayBeacon beacon = null;
        int idleFrames = 0;
        Scenes.Run(3000, () =>
        {
            if (beacon == null && Manager.Exists())
                beacon = PlaceLevel();
            return AgentAI.GetAgents().Count > 0 && ++idleFrames > 120;
        });
        AgentAI.AgentClass[] owned = Manager.LocalPlayer.GetOwnedAgents();
        Assert.Equal(_game == GameRunner.GameType.SinglePlayer ? 1 : 4, owned.Length);
        AgentAI[] agents = UnityEngine.Object.FindObjectsOfType<AgentAI>();
        Assert.Equal(owned.OrderBy(c => c), agents.Select(a => a.GetClass()).OrderBy(c => c));
        // Each stands on a spawn point of its own while there are free ones (the beacon has three).
        Assert.Equal(System.Math.Min(agents.Length, beacon.m_SpawnPoints.Length), agents.Select(a => a.transform.position).Distinct().Count());
        foreach (AgentAI agent in agents)
        {
            Assert.Contains(agent.transform.position, beacon.m_SpawnPoints.Select(p => p.position));
            Assert.True(agent.m_Stack.IsEmpty() && agent.m_Wardrobe.IsBuilt() && agent.m_Health.is_concious);
        }
        // A civilian falls back to wandering the civilians' graph; an agent waits for orders with an empty stack.
        Assert.NotNull(Assert.Single(UnityEngine.Object.FindObjectsOfType<CivilianAI>()).m_Stack.Find<StatePatrolGraph>());
        // Nothing thrown; a first run's missing options file is a caught, expected error.
        Assert.Empty(Thrown());
    }
}
