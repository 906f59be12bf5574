using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The world's objects in a game started as the host does: the level's objects (a relay beacon, a generator, a
// security hub, a door, cameras, terminals...) are placed as a level holds them, and driven through the
// game's own entry points.
public class WorldTests : GameTest
{
    RelayBeacon m_Beacon;

    // A single-player game started by the game runner, with a level's beacon, until the owned agent stands there.
    AgentAI StartGame() => StartWithTheLevel(beacon => m_Beacon = beacon, agent => agent.m_Stack.IsEmpty());

    static void Link(GameObject _parent, GameObject _child)
    {
        _parent.GetComponent<NetworkedNode>().m_Children.Add(_child.GetComponent<NetworkedNode>());
        _child.GetComponent<NetworkedNode>().m_Parents.Add(_parent.GetComponent<NetworkedNode>());
    }

    // A powered, locked door, and two metres before the soldier the security hub that secures it (a box that the pointer's
    // ray meets): the soldier selected by a click on it, the pointer resting on the hub and a right click send it to hack
    // the hub, which unlocks the door until the hack runs out.
    [Fact]
    public void AHackedHubUnlocksItsDoorUntilTheHackRunsOut()
    {
        AgentAI agent = StartGame();
        GameObject generator = Place("Generator", new Vector3(20f, 0f, 0f), g => g.GetComponent<PowerNetwork>().m_GeneratesPower = true, typeof(NetworkedNode), typeof(PowerNetwork));
        GameObject hub = Place("SecurityHub", agent.transform.position + Vector3.forward * 2f, h =>
        {
            Hackable hack = h.GetComponent<Hackable>();
            hack.m_hackerLevelRequired = 0;
            hack.m_TimeToRemainHacked = 2f;
            Point(h.GetComponent<BasicInteractable>(), agent.transform.position);
        }, typeof(UID), typeof(BoxCollider), typeof(NetworkedNode), typeof(SecurityNetwork), typeof(Hackable), typeof(BasicInteractable), typeof(UIEntityInterface));
        GameObject door = Place("Door", new Vector3(30f, 0f, 0f), d =>
        {
            Link(generator, d);
            Link(hub, d);
            d.GetComponent<Door>().m_Doors = new Transform[0];
            d.GetComponent<Door>().m_RequiredSecurityPass = SecurityKey.AlwaysLocked;
        }, typeof(UID), typeof(Animation), typeof(NetworkedNode), typeof(SecurityNetwork), typeof(PowerNetwork), typeof(Door), typeof(UIEntityInterface));
        Scenes.Frame();
        Door theDoor = door.GetComponent<Door>();
        Assert.True(theDoor.IsSecure && theDoor.Powered);

        ClickAt(agent.transform.position);
        ClickAt(hub.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => !theDoor.IsSecure, 600), "the door is still locked");
        Assert.True(hub.GetComponent<Hackable>().IsHacked());
        // The hub's tracker shows it hacked, the door's shows the time the hack has left.
        EntityTrackerUi hubTracker = hub.GetComponent<UIEntityInterface>().EntityTrackerUi, doorTracker = door.GetComponent<UIEntityInterface>().EntityTrackerUi;
        Assert.True(Until(() => doorTracker.gameObject.activeSelf && doorTracker.m_ActivityTimer.m_TimerImage.fillAmount > 0f, 30), "no countdown on the door");
        Assert.Equal("HackDepleting", doorTracker.m_ActivityTimer.m_ActivityIconImage.sprite.name);
        Assert.Equal("Hacked", hubTracker.m_TrackerIcon.m_IconImage.sprite.name);
        Assert.True(Until(() => theDoor.IsSecure, 600), "the door stays unlocked");
        Assert.False(hub.GetComponent<Hackable>().IsHacked());
        Assert.Null(doorTracker.m_ActivityTimer.m_ActivityIconImage.sprite);
        Assert.Empty(Thrown());
    }

    [Fact]
    public void AQuestPingsItsBeaconOnTheMapUntilALaterStepRemovesItAndThePlayerPingsAPoint()
    {
        // The story: a quest that pings a relay beacon, and a later step that takes the ping away.
        GameObject story = new GameObject("Story");
        story.SetActive(false);
        QuestElement quest = Step<QuestElement>("Quest", Step<QuestElement>("BaseQuest", story.transform, 1, true).transform, 2, true);
        QRelayBeaconPings beaconPing = new GameObject("BeaconPing").AddComponent<QRelayBeaconPings>();
        beaconPing.transform.SetParent(quest.transform, false);
        Step<QRemovePings>("RemovePings", quest.transform, 3, false).m_Targets.Add(beaconPing.transform);
        Scenes.BaseQuest = story.GetComponentInChildren<QuestElement>(true);
        StartGame();

        QuestElement running = QuestManager.Get().GetQuestElement(2);
        running.GetComponentInChildren<QRelayBeaconPings>().m_Beacons.Add(m_Beacon);
        Assert.True(running.CanActivatePing());
        running.ActivatePing();
        Scenes.Frame();
        Assert.Equal(new[] { m_Beacon.transform }, MapPing.Get().Pings.Select(p => p.GetTarget()));
        QuestManager.Get().GetQuestBit(3).gameObject.SetActive(true);
        Scenes.Frame();
        Assert.Empty(MapPing.Get().Pings);

        Manager.LocalPlayer.CreateCustomPing(new Vector3(5f, 0f, 5f));
        Scenes.Frame();
        Assert.Equal(new Vector3(5f, 0f, 5f), MapPing.Get().CustomPing.transform.position);
        Assert.Equal(new[] { MapPing.Get().CustomPing.transform }, MapPing.Get().Pings.Select(p => p.GetTarget()));
    }

    [Fact]
    public void HackingACctvTerminalSwitchesItsCameraOffUntilTheHackRunsOut()
    {
        AgentAI agent = StartGame();
        Place("Compound", Vector3.zero, c => c.GetComponent<Compound>().m_Areas = new System.Collections.Generic.List<CompoundArea>(), typeof(Compound));
        GameObject terminal = Place("CctvTerminal", agent.transform.position + Vector3.forward, t =>
        {
            t.GetComponent<Hackable>().m_hackerLevelRequired = 0;
            t.GetComponent<Hackable>().m_TimeToRemainHacked = 2f;
            Point(t.GetComponent<BasicInteractable>(), agent.transform.position);
        }, typeof(UID), typeof(NetworkedNode), typeof(CCTVNetwork), typeof(Hackable), typeof(BasicInteractable));
        GameObject cam = Place("CctvCamera", new Vector3(0f, 4f, 20f), c =>
        {
            Link(terminal, c);
            CctvCamera camera = c.GetComponent<CctvCamera>();
            camera.m_CameraViewer = new GameObject("Body").transform;
            camera.m_CameraViewer.SetParent(c.transform, false);
            camera.m_Pitch = camera.m_CameraViewer;
            camera.m_SpotLight = new GameObject("Spot", typeof(LensFlare)).AddComponent<Light>();
            camera.m_PointLight = new GameObject("Point").AddComponent<Light>();
            camera.m_LightBeams = new GameObject("Beams").AddComponent<MeshRenderer>();
            camera.m_LightBeams.sharedMaterial = new Material((Shader)null);
        }, typeof(UID), typeof(Health), typeof(NetworkedNode), typeof(CCTVNetwork), typeof(CctvCamera));
        CctvCamera cctv = cam.GetComponent<CctvCamera>();
        // Switched on, it flickers a moment before it watches (its state comes by the host's RPC, which the host's own
        // client handles in the frame's network update).
        Scenes.Frame();
        Assert.True(Until(() => cctv.State == CctvCamera.CCTVState.idle && cctv.m_SpotLight.enabled, 300));

        agent.PushStateBasicInteract(terminal.GetComponent<BasicInteractable>(), true, false, MoveType.RUN);
        Assert.True(Until(() => !cctv.m_SpotLight.enabled, 600), "the camera stays on");
        Assert.True(Until(() => cam.GetComponent<CCTVNetwork>().ShouldTrackerBeVisible(), 30), "no countdown on the camera");
        Assert.True(Until(() => cctv.m_SpotLight.enabled && cctv.State == CctvCamera.CCTVState.idle, 900), "the camera stays off");
    }

    [Fact]
    public void AnAgentUsingADataTerminalReleasesTheDistrictsNextStory()
    {
        AgentAI agent = StartGame();
        InfoManager.InfoData story = Manager.GetInfoManager().GetInfoData(1);
        GameObject terminal = Place("DataTerminal", agent.transform.position + Vector3.forward,
            t => Point(t.GetComponent<BasicInteractable>(), agent.transform.position), typeof(UID), typeof(BasicInteractable), typeof(InformationTerminal));

        Assert.False(story.m_Purchased);
        agent.PushStateBasicInteract(terminal.GetComponent<BasicInteractable>(), true, false, MoveType.RUN);
        Assert.True(Until(() => story.m_Purchased, 600));
        Assert.Empty(Thrown());
    }

    [Fact]
    public void TheTeleportButtonOfASelectedBeaconFastTravelsTheAgentsThere()
    {
        AgentAI agent = StartGame();
        RelayBeacon far = UnityEngine.Object.Instantiate(m_Beacon.gameObject, new Vector3(200f, 0f, 200f), Quaternion.identity).GetComponent<RelayBeacon>();
        Scenes.Frame();

        // A click on the beacon selects it (it carries no collider for the input control's ray here).
        far.gameObject.AddComponent<Selectable>().SetSelected(true);
        Scenes.Frame();
        RelayBeaconUi ui = Manager.GetUIManager().m_EntityInfoPanelUi.GetComponentInChildren<RelayBeaconUi>();
        Assert.Same(far, ui.RelayBeacon);
        Click(ui.m_TeleportAllButton);
        Assert.Contains(agent.transform.position, far.m_SpawnPoints.Select(p => p.position));
        Assert.True(far.AtSpawnPoint(agent));
        // The story's message that explains fast travel the first time.
        Assert.True(Manager.GetMessageManager().Delivered(Manager.GetMessageManager().FindMessageWithHeadingToken("STORY_TUTE_FAST_TRAVEL_TITLE")));
        Assert.Empty(Thrown());
    }

    [Fact]
    public void TheMinimapShowsTheAgentTheCivilianAndTheActiveBeacon()
    {
        AgentAI agent = StartGame();
        int mapLayer = LayerMask.NameToLayer(DMMap.DmMapLayerName);
        Func<Component, string, bool> onMap = (c, icon) => c != null && c.GetComponentsInChildren<Transform>().Any(t => t.name == icon + "(Clone)" && t.gameObject.layer == mapLayer);
        Func<DMMapIcon> beaconIcon = () => m_Beacon.GetComponentInChildren<DMMapIcon>();
        Assert.True(Until(() => onMap(agent, "MapIconAgentOP") && onMap(UnityEngine.Object.FindObjectOfType<CivilianAI>(), "MapIconCivOP") && beaconIcon() != null, 300));
        Scenes.Frame();
        Assert.Same(DMMap.instance.iconContainer.transform, beaconIcon().iconGO.transform.parent);
    }

    // A level's story whose first steps are a timed wait and a relay beacon's activation (each turning its step on).
    [Fact]
    public void AStoryWhoseFirstStepsAreAWaitAndABeaconsActivationRuns()
    {
        GameObject level = new GameObject("Quests");
        level.SetActive(false);
        QuestElement story = Step<QuestElement>("Story", level.transform, 1, true);
        QWait wait = Step<QWait>("Wait", story.transform, 2, true);
        wait.m_WaitTime = 1f;
        Step<QBase>("Waited", wait.transform, 3, false);
        QRelayBeaconActivated activated = Step<QRelayBeaconActivated>("BeaconActivated", story.transform, 4, true);
        activated.m_ReactAfterAll = true;
        Step<QBase>("Activated", activated.transform, 5, false);
        Scenes.BaseQuest = story;
        RelayBeacon second = null;
        StartWithTheLevel(_ => second = Place("RelayBeacon", new Vector3(-10f, 0f, 10f), go => Beacon(go, 1), typeof(UID), typeof(Animation), typeof(RelayBeacon)).GetComponent<RelayBeacon>());
        Assert.True(Until(() => QuestManager.Get().GetQuestBit(3).gameObject.activeSelf));
        second.Activated = true;
        Assert.True(Until(() => QuestManager.Get().GetQuestBit(5).gameObject.activeSelf, 10));
        Assert.Empty(Thrown());
    }
}
