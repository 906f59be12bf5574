using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The city's AI in a game started as the host does (single player), with what a level holds beside the beacon where
// the agent spawns: a ground, a compound with the spawn point its squads come out of and a patrol route, a turret
// spawner.
public class CityAiTests : GameTest
{
    // Some twenty metres from the beacon's spawn points.
    static readonly Vector3 ms_SpawnPoint = new Vector3(12f, 0f, -8f);

    // A compound of _group covering the level (its tiles are unpainted), on a ground, with a spawn point whose way in and
    // way out are interactions that start where it stands, and _patrols patrols of one; serialized arrays are empty as
    // the engine loads them.
    internal static Compound PlaceCompound(GroupID _group, int _patrols = 0)
    {
        PlaceGround();
        GameObject compound = new GameObject("Compound");
        compound.SetActive(false);
        Compound c = compound.AddComponent<Compound>();
        c.m_Group = _group;
        c.m_PatrolSquadSizes = Enumerable.Repeat(new CompoundArea.SquadSize { min = 1, max = 1 }, _patrols).ToArray();
        c.m_ForceSpawnOnceAtStart = _patrols > 0;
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
        Point(interaction, go.transform.position);
        return interaction;
    }

    // The squad manager outlives a game: squads of an earlier game have no members left (and its recent requests are
    // of an earlier game too, so the tests' requests ignore them).
    internal static Squad Reinforcements() => SquadManager.Get().m_Squads.Values.FirstOrDefault(s => s.m_IsReinforcements && SquadManager.Get().GetSquadMembers(s.m_SquadID).Count > 0);

    [Fact]
    public void ACallForHelpBringsASquadOfTheCompoundOutOfItsSpawnPointToLookIntoThePlace()
    {
        AgentAI agent = StartWithTheLevel(_ => PlaceCompound(GroupID.Corporate));
        Vector3 place = agent.transform.position;
        SquadManager.Get().RequestSquadsToLocation(place, 0.9f, 40f, 60f, GroupID.Corporate, true, true);
        Assert.True(Until(() => Reinforcements() != null));
        Squad squad = Reinforcements();
        AIEntity leader = squad.GetLeader();
        Assert.Equal((GroupID.Corporate, 2), (squad.m_GroupID, squad.m_SquadMembers.Count));
        Assert.All(squad.m_SquadMembers, m => Assert.Equal((ms_SpawnPoint.x, ms_SpawnPoint.z), (m.transform.position.x, m.transform.position.z)));
        Assert.Equal(place, leader.m_Stack.Find<StateInvestigateSuspect>().m_InvestigatePos);
        Assert.Equal(leader.transform, squad.m_SquadMembers[1].GetComponent<AIEntity>().m_Stack.Find<FollowState>().m_Follow);
        // The squad goes there (a drone flies over the ground).
        Assert.True(Until(() => squad.m_SquadMembers.All(m => new Vector2(m.transform.position.x - place.x, m.transform.position.z - place.z).magnitude < 6f)));
    }

    // Graph nodes, each linked to the next and the last to the first.
    static void PlaceRoute(params Vector3[] _at)
    {
        GraphNode[] nodes = _at.Select(p => { GameObject go = new GameObject("GraphNode"); go.transform.position = p; return go.AddComponent<GraphNode>(); }).ToArray();
        for (int i = 0; i < nodes.Length; i++)
            nodes[i].AddNext(nodes[(i + 1) % nodes.Length]);
    }

    // The police compound's patrol walks its route towards the agent, who hacks something there (an interaction that
    // looks suspect while it runs). The compound is placed once the game is up, as a level loaded with it.
    [Fact]
    public void APatrollingOfficerWhoSeesAnAgentHackLooksIntoItArrestsEscortsAndLetsTheAgentGo()
    {
        AgentAI agent = StartWithTheLevel(null);
        Compound compound = PlaceCompound(GroupID.Police, 1);
        PlaceRoute(Vector3.zero, new Vector3(20f, 0f, 20f));
        AIEntity officer = null;
        Assert.True(Until(() => (officer = Object.FindObjectsOfType<AIEntity>().FirstOrDefault(a => a.m_Group == GroupID.Police)) != null));
        Vector3 spawned = officer.transform.position;
        Assert.True(Until(() => (officer.transform.position - spawned).magnitude > 2f));
        BasicInteractable hack = Interaction("Hack", agent.transform);
        hack.m_InteractingSuspicion = 30f;
        hack.m_MinTime = hack.m_MaxTime = 10f;
        agent.PushStateBasicInteract(hack, true, false, MoveType.RUN);
        Assert.True(Until(() => officer.m_Stack.Find<StateInvestigateSuspect>(true) != null));
        // Arrested: the agent stands, hands up, in an arrest group of the compound, which the officer escorts.
        Assert.True(Until(() => agent.m_Stack.Find<StateArrested>() != null));
        Assert.True(compound.m_ArrestGroups.Single().ContainsPerp(agent.transform) && agent.IsBeingArrested());
        Assert.Same(compound.m_ArrestGroups.Single(), officer.m_ArrestGroup);
        Assert.True(Until(() => officer.m_Stack.Find<FollowState>(true)?.m_Follow == agent.transform));
        // The arrest ends: the agent is let go, the group leaves the world and the officer patrols on.
        Assert.True(Until(() => officer.m_Stack.Find<StateArrestSecure>() == null));
        Assert.Equal((null, null, false), (agent.m_Stack.Find<StateArrested>(), agent.m_ArrestGroup, agent.IsBeingArrested()));
        Assert.True(Until(() => compound.m_ArrestGroups.Count == 0));
        Assert.NotNull(officer.m_Stack.Find<StatePatrolGraph>());
    }

    // The city's civilians far off the agent stay fake and walk the level's route, laid out with the level.
    [Fact]
    public void AFakeCivilianFarOffWalksItsRoute()
    {
        StartWithTheLevel(_ => PlaceRoute(new Vector3(200f, 0f, 200f), new Vector3(240f, 0f, 200f)));
        FakeCiv civ = FakeCivManager.Get().m_FakeCivs[0];
        Vector3 was = civ.GetPos();
        Frames(10);
        Assert.NotEqual(was, civ.GetPos());
        Assert.Empty(Thrown());
    }

    // A shot, raised as a weapon raises it (SHOT_FIRED from its owner, as far as it is heard), sends the civilian near
    // by running away from it.
    [Fact]
    public void ACivilianWhoHearsAShotRunsFromIt()
    {
        AgentAI agent = StartWithTheLevel(_ => PlaceCompound(GroupID.Corporate));
        CivilianAI civilian = Object.FindObjectOfType<CivilianAI>();
        Assert.True(Until(() => civilian.m_Stack.Find<StatePatrolGraph>() != null));
        float away = (civilian.transform.position - agent.transform.position).magnitude;
        AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.SHOT_FIRED, agent.transform, agent.transform, 30f, ActionPriority.MsgGunFired, Message.AllGroups, false));
        Assert.True(Until(() => civilian.m_Stack.Find<StateFlee>() != null && (civilian.transform.position - agent.transform.position).magnitude > away + 10f));
    }

    [Fact]
    public void ALevelsTurretSpawnerPlacesItsTurretOnceTheGameIsHosted()
    {
        TurretSpawner spawner = null;
        StartWithTheLevel(_ =>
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
        Assert.True(Until(() => Object.FindObjectOfType<TurretAI>() != null));
        TurretAI turret = Object.FindObjectOfType<TurretAI>();
        Assert.Equal((spawner.transform.position, GroupID.Corporate), (turret.transform.position, turret.m_Group));
        Assert.True(turret.IsWorking());
    }

    // The corporation's compound stands on a secure area of the level's tile map (its tiles painted secure under the
    // area's id, as a level's tile map holds them), a guard beside it: the agent sent in trespasses there, and the guard
    // who sees it arrests it, as CalcSuspiciousEventResponse decides.
    [Fact]
    public void AnAgentWhoWalksIntoASecureAreaOfTheCorporationTrespassesAndAGuardWhoSeesItArrestsIt()
    {
        AgentAI agent = StartWithTheLevel(_ =>
        {
            for (int x = -4; x <= 4; x++)
                for (int z = -4; z <= 4; z++)
                    TileMap.Get().Set(x, z, (7 << TileMap.BitShift) | 1);
            PlaceCompound(GroupID.Corporate);
        });
        AIEntity guard = SpawnManager.SpawnFromPrefab(Manager.GetNetworkManager().spawnPrefabs.First(p => p.name == "GuardPrefab").transform, new Vector3(-6f, 0f, 6f), null, 0);
        guard.transform.rotation = Quaternion.LookRotation(new Vector3(1f, 0f, -1f));
        Assert.True(Until(() => guard.m_Wardrobe.IsBuilt()));
        Assert.False(agent.IsTrespassing());
        Manager.GetInputControl().m_Client.IssueNewCommand(new CommandData(agent.m_UID.GetID(), CommandID.GOTO, Vector3.zero));
        Assert.True(Until(() => agent.IsTrespassing()));
        Assert.Equal(GroupID.Corporate, agent.m_CompoundAreaOwner);
        Assert.True(Until(() => guard.m_Stack.Find<StateArrestSecure>() != null && agent.m_Stack.Find<StateArrested>() != null));
    }

    // A guard post of the corporation (one guard point) held by a guard for a while, then left: a guard looking for a post
    // (StateGuard asks the guard node manager) passes it over until it has stood empty for its unguarded time.
    [Fact]
    public void AGuardPostLeftByItsGuardIsSoughtOnlyOnceItHasStoodEmptyForItsUnguardedTime()
    {
        StartWithTheLevel(_ => PlaceCompound(GroupID.Corporate));
        AIEntity guard = SpawnManager.SpawnFromPrefab(Manager.GetNetworkManager().spawnPrefabs.First(p => p.name == "GuardPrefab").transform, new Vector3(-6f, 0f, 6f), null, 0);
        GuardNode post = Place("GuardNode", new Vector3(-6f, 0f, 6f), go =>
        {
            go.GetComponent<GuardNode>().m_UnguardedTime = 1f;
            GameObject point = new GameObject("GuardPoint");
            point.transform.SetParent(go.transform, false);
            go.GetComponent<GuardNode>().m_GuardPoints.Add(point.AddComponent<GuardPoint>());
        }, typeof(GuardNode)).GetComponent<GuardNode>();
        GuardPoint held = post.AssignGuardToPoint(guard);
        Frames(120);
        held.RemoveGuard(guard);
        Assert.Null(GuardNodeManager.Get().FindBestGuardNode(post.transform.position, 50f, GroupID.Corporate));
        Assert.True(Until(() => GuardNodeManager.Get().FindBestGuardNode(post.transform.position, 50f, GroupID.Corporate) == post, 120));
    }
}
