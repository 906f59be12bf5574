using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The city's AI in a game started as the host does (single player), with what a level holds beside the beacon where
// the agent spawns: a ground, a compound with the spawn point its squads come out of, a turret spawner.
[Collection("Engine")]
public class CityAiTests : IDisposable
{
    // A few metres before the beacon's spawn points, facing them.
    static readonly Vector3 ms_SpawnPoint = new Vector3(12f, 0f, 9.5f);

    public CityAiTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        SceneOneTests.EndGame();
    }

    // A compound of _group covering the level (its tiles are unpainted), on a ground, with a spawn point whose way in and
    // way out are interactions that start where it stands; serialized arrays are empty as the engine loads them.
    internal static Compound PlaceCompound(GroupID _group)
    {
        GameObject ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("Ground") };
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(200f, 1f, 200f);
        box.center = new Vector3(0f, -0.5f, 0f);
        GameObject compound = new GameObject("Compound");
        compound.SetActive(false);
        compound.AddComponent<Compound>().m_Group = _group;
        compound.SetActive(true);
        GameObject point = new GameObject("SpawnPoint");
        point.SetActive(false);
        point.transform.position = ms_SpawnPoint;
        SpawnData spawn = point.AddComponent<SpawnData>();
        spawn.m_SpawnInteraction = Interaction("In", point.transform);
        spawn.m_DeSpawnInteraction = Interaction("Out", point.transform);
        point.SetActive(true);
        return compound.GetComponent<Compound>();
    }

    static BasicInteractable Interaction(string _name, Transform _parent)
    {
        GameObject go = new GameObject(_name);
        go.transform.SetParent(_parent, false);
        go.AddComponent<UID>();
        BasicInteractable interaction = go.AddComponent<BasicInteractable>();
        interaction.m_StartAnimTriggers = interaction.m_Anims = interaction.m_EndAnimTriggers = new string[0];
        interaction.m_ListStartedInteraction = new System.Collections.Generic.List<uint>();
        interaction.m_InteractionData.Add(new BasicInteractable.InteractionData { m_StartPoint = go.transform });
        return interaction;
    }

    // Starts the game with the level; _place puts in the rest of the level once scene 1 is in. Returns the agent.
    internal static AgentAI Start(Action _place)
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        bool placed = false;
        Scenes.Run(3000, () =>
        {
            if (!placed && Manager.Exists())
            {
                placed = true;
                SceneOneTests.PlaceLevel();
                _place();
            }
            return AgentAI.GetAgents().Count > 0;
        });
        return AgentAI.GetAgents()[0];
    }

    // The squad manager outlives a game: squads of an earlier game have no members left (and its recent requests are
    // of an earlier game too, so the tests' requests ignore them).
    internal static Squad Reinforcements() => SquadManager.Get().m_Squads.Values.FirstOrDefault(s => s.m_IsReinforcements && SquadManager.Get().GetSquadMembers(s.m_SquadID).Count > 0);

    [Fact]
    public void ACallForHelpBringsASquadOfTheCompoundOutOfItsSpawnPointToLookIntoThePlace()
    {
        AgentAI agent = Start(() => PlaceCompound(GroupID.Corporate));
        Vector3 place = agent.transform.position;
        SquadManager.Get().RequestSquadsToLocation(place, 0.9f, 40f, 60f, GroupID.Corporate, true, true);
        Assert.True(MenuTests.Until(() => Reinforcements() != null));
        Squad squad = Reinforcements();
        AIEntity leader = squad.GetLeader();
        Assert.Equal((GroupID.Corporate, 2), (squad.m_GroupID, squad.m_SquadMembers.Count));
        Assert.All(squad.m_SquadMembers, m => Assert.Equal((ms_SpawnPoint.x, ms_SpawnPoint.z), (m.transform.position.x, m.transform.position.z)));
        Assert.Equal(place, leader.m_Stack.Find<StateInvestigateSuspect>().m_InvestigatePos);
        Assert.Equal(leader.transform, squad.m_SquadMembers[1].GetComponent<AIEntity>().m_Stack.Find<FollowState>().m_Follow);
    }

    [Fact]
    public void APoliceOfficerToldToLookIntoAnAgentWithinReachArrestsTheAgentInAnArrestGroupOfTheCompound()
    {
        Compound compound = null;
        AgentAI agent = Start(() => compound = PlaceCompound(GroupID.Police));
        SquadManager.Get().RequestSquadsToLocation(agent.transform.position, 0.9f, 40f, 1f, GroupID.Police, true, true);
        // Out of the spawn point, the officer looks into the place.
        Assert.True(MenuTests.Until(() => Reinforcements() != null && Reinforcements().GetLeader().m_Stack.Find<StateBasicInteraction>() == null));
        AIEntity officer = Reinforcements().GetLeader();
        // The message that has the police look into someone, the agent a few metres before the officer.
        AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.ACTION_NEED_TO_INVESTIGATE, agent.transform, agent.transform, 20f, 0.9f, 1 << (int)GroupID.Police));
        Assert.True(MenuTests.Until(() => officer.m_Stack.Find<StateArrestSecure>() != null));
        Assert.True(compound.m_ArrestGroups.Single().ContainsPerp(agent.transform) && agent.IsBeingArrested());
        Assert.Same(compound.m_ArrestGroups.Single(), officer.m_ArrestGroup);
    }

    [Fact]
    public void ALevelsTurretSpawnerPlacesItsTurretOnceTheGameIsHosted()
    {
        TurretSpawner spawner = null;
        Start(() =>
        {
            PlaceCompound(GroupID.Corporate);
            GameObject go = new GameObject("TurretSpawner");
            go.SetActive(false);
            go.transform.position = new Vector3(8f, 0f, 8f);
            go.AddComponent<UID>().m_Group = GroupID.Corporate;
            go.AddComponent<NetworkedNode>();
            spawner = go.AddComponent<TurretSpawner>();
            spawner.m_TurretPrefab = Manager.GetNetworkManager().spawnPrefabs.Select(p => p.GetComponent<TurretAI>()).Single(t => t != null);
            go.SetActive(true);
        });
        Assert.True(MenuTests.Until(() => Object.FindObjectOfType<TurretAI>() != null));
        TurretAI turret = Object.FindObjectOfType<TurretAI>();
        Assert.Equal((spawner.transform.position, GroupID.Corporate), (turret.transform.position, turret.m_Group));
        Assert.True(turret.IsWorking());
    }
}
