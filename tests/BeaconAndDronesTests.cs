using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// A relay beacon, an agent's drones and its talk, in a single-player game started as the host does (the game's runner,
// the level's beacon), driven through the game's own entry points.
public class BeaconAndDronesTests : GameTest
{
    // A level's beacon, off, two metres before the soldier (a box that the pointer's ray meets): the soldier selected by a
    // click on it, the pointer resting on the beacon and a right click send it to activate the beacon, which saves the
    // game first.
    [Fact]
    public void AnAgentActivatingABeaconAutoSavesBeforeTheBeaconTurnsOn()
    {
        AgentAI agent = Game();
        RelayBeacon beacon = Place("Beacon", agent.transform.position + Vector3.forward * 2f, b =>
        {
            Beacon(b, 0);
            Point(b.GetComponent<BasicInteractable>(), agent.transform.position);
        }, typeof(UID), typeof(Animation), typeof(BoxCollider), typeof(RelayBeacon), typeof(BasicInteractable)).GetComponent<RelayBeacon>();
        Scenes.Frame();
        Assert.False(beacon.IsActive());

        ClickAt(agent.transform.position);
        ClickAt(beacon.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => RelayBeaconManager.Get().RespawnBeacon == beacon, 600), "the beacon stays off");
        Assert.True(beacon.m_ActiveMesh.gameObject.activeSelf);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi>(), row => row.m_MessageText.text.Contains("AUTOSAVE"));
        Assert.Empty(Thrown());
    }

    // Scene 1's drone gear gives the agent a drone and the ability that deploys its drones, which looks for the fixed id
    // 1399.
    [Fact]
    public void AnAgentsDroneGearGivesItADroneThatDeploysWhenTheAbilityIsPressed()
    {
        AgentAI agent = Game();
        agent.GetItems().Add(Manager.GetItemManager().GetAllItems().Single(i => i.m_GearSubCategory == ItemSubCategories.Drone).m_ID, -1, true, -1);
        Scenes.Frame();
        FlyingSimpleDroneAI drone = Assert.Single(UnityEngine.Object.FindObjectsOfType<FlyingSimpleDroneAI>());
        Assert.Equal(agent.netId, drone.m_OwnerNetId);
        // It flies in, then rides on its agent's back.
        Assert.True(Until(() => !drone.IsDeployed, 600), "the drone stays out");

        Press(agent, 1399);
        Assert.True(agent.m_Abilities.GetAbility(1399).IsActive());
        Assert.True(Until(() => drone.IsDeployed, 300), "the drone stays with its agent");
    }

    // The level's civilian is a scientist, found by the agent's world scan: talked to, the agent's bribe brings him in as
    // a researcher.
    [Fact]
    public void AnAgentTalkingToAScannedScientistGainsAResearcher()
    {
        AgentAI agent = Game();
        int id = Manager.GetAbilityManager().m_AbilityTalk[0].m_ID;
        CivilianAI civilian = UnityEngine.Object.FindObjectOfType<CivilianAI>();
        // Made a VIP as the spawn manager makes one.
        civilian.gameObject.NotifyAddComponent<VIP>(false, false).Networkm_VIPType = VIPType.Scientist;
        Press(agent, Manager.GetAbilityManager().m_AbilityWorldScan[0].m_ID);
        Assert.True(Until(() => civilian.HasBeenScanned, 600), "the scan doesn't find him");
        Assert.True(civilian.GetComponent<Talkable>().IsAvailableToTalk(agent));
        int researchers = ProgressionManager.Get().GetResearcherCount();

        Press(agent, id);
        ClickAt(civilian.transform.position);
        // He waits for the agent, who walks up to him.
        Assert.True(Until(() => civilian.m_Stack.Find<StateTalk>(true)?.TalkTargetAi == agent, 60), "he doesn't wait for the agent");
        Assert.True(Until(() => ProgressionManager.Get().GetResearcherCount() > researchers, 1200), "no researcher");
        Assert.NotNull(civilian.m_Stack.Find<StateReturnToBase>(true));
    }
}
