using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Abilities of scene 1's records, which the agents start with, pressed through their buttons on the HUD (and the HUD's
// agent portrait) and aimed by the player's click in the world, in a game started as the host does.
public class AbilityTests : GameTest
{
    static AbilityManager Records => Manager.GetAbilityManager();

    [Fact]
    public void PressingStealthCloaksTheAgentUntilItIsPressedAgain()
    {
        AgentAI agent = Game();
        int id = Records.m_AbilityStealth[0].m_ID;
        Ability stealth = agent.m_Abilities.GetAbility(id);

        Press(agent, id);
        Frames(2);
        Assert.True(stealth.IsActive());
        Assert.True(agent.m_UID.m_IsCloaked && agent.m_UID.m_IgnoreMe);

        Frames(600);
        Assert.True(agent.m_UID.m_IsCloaked);
        Press(agent, id);
        Frames(2);
        Assert.True(stealth.IsReady());
        Assert.False(agent.m_UID.m_IsCloaked);
        Assert.Empty(Thrown());
    }

    [Fact]
    public void AMeleeBlowOnTheClickedCivilianLandsOnTheAnimationsEvent()
    {
        AgentAI agent = Game();
        CivilianAI civilian = Object.FindObjectOfType<CivilianAI>();
        int id = Records.m_AbilityMeleeAttack[0].m_ID;
        Ability melee = agent.m_Abilities.GetAbility(id);

        Press(agent, id);
        Assert.True(melee.IsPrepped());
        ClickAt(civilian.transform.position);
        Frames(10);
        Assert.Equal(100f, civilian.m_Health.GetHealth());
        agent.AnimEvent("Melee");
        Assert.Equal(80f, civilian.m_Health.GetHealth());
    }

    [Fact]
    public void AHijackRefusesAnAllyAndHoldsTheClickedCivilianInItsTimeGivingItAbilitiesThatShowAndFreeIt()
    {
        AgentAI agent = Game();
        CivilianAI civilian = Object.FindObjectOfType<CivilianAI>();
        AbilityHijack.AbilityData record = Records.m_AbilityHijack[0];
        Ability hijack = agent.m_Abilities.GetAbility(record.m_ID);

        Press(agent, record.m_ID);
        ClickAt(agent.transform.position);
        Assert.True(hijack.IsReady());

        Press(agent, record.m_ID);
        ClickAt(civilian.transform.position);
        // The hijack takes 3 s, and 2 s more for each level that the civilian needs above the soldier's.
        float time = AbilityHijack.GetHijackTime(civilian.HijackLevelRequired, agent.GetHijackerLevel());
        Frames((int)(time * 60f) - 30);
        Assert.Equal(Ability.AbilityState.activating, hijack.m_State);
        Assert.False(civilian.m_UID.m_IsHijacked);
        Frames(60);
        Assert.True(civilian.m_UID.m_IsHijacked);
        Assert.True(hijack.IsReady());

        // The civilian's own abilities, given by the hijack, on the hijacked HUD: its info, and its release.
        Frames(2);
        Press(civilian, record.m_HijackedAbilityIDs[1]);
        Assert.True(Manager.GetUIManager().EntityInfoController.IsPanelVisible());
        Assert.Equal(civilian.m_UID, Manager.GetUIManager().EntityInfoController.DisplayedEntity);
        Press(civilian, record.m_HijackedAbilityIDs[0]);
        Assert.False(civilian.m_UID.m_IsHijacked);
        Assert.Empty(Thrown());
    }

    [Fact]
    public void APressCostsItsEnergyAndStartsItsCooldownAndNeedsBoth()
    {
        AgentAI agent = Game();
        int id = Records.m_AbilityShieldRecharge[0].m_ID;
        Ability recharge = agent.m_Abilities.GetAbility(id);
        Energy energy = agent.GetComponent<Energy>();
        energy.SetRegenRate(0f);

        Press(agent, id);
        Assert.True(recharge.IsActive());
        Assert.Equal(70f, energy.EnergyValue);
        // The game's runner makes cooldowns 20 times faster: 0.1 s here.
        Until(() => recharge.IsCoolingDown(), 60);
        Assert.True(recharge.IsReady() && recharge.IsCoolingDown());
        Press(agent, id);
        Assert.True(recharge.IsReady());
        Assert.Equal(70f, energy.EnergyValue);

        Frames(60);
        energy.SetEnergy(20f);
        Frames(1);
        Press(agent, id);
        Assert.True(recharge.IsReady());
        energy.SetEnergy(30f);
        Frames(1);
        Press(agent, id);
        Assert.True(recharge.IsActive());
    }

    [Fact]
    public void WhileSniperSetupIsUpOnlyTheAbilitiesItAllowsArePressed()
    {
        AgentAI agent = Game();
        int sniper = Records.m_AbilitySniperSetup[0].m_ID, stealth = Records.m_AbilityStealth[0].m_ID, drawFire = Records.m_AbilityDrawFire[0].m_ID;

        Press(agent, sniper);
        Assert.True(agent.m_Abilities.GetAbility(sniper).IsActive());
        Press(agent, stealth);
        Press(agent, drawFire);
        Assert.True(agent.m_Abilities.GetAbility(stealth).IsReady());
        Assert.True((agent.m_Flags & EntityFlags.DrawFire) != 0);

        Press(agent, sniper);
        Assert.True(agent.m_Abilities.GetAbility(sniper).IsReady());
        Frames(1);
        Press(agent, stealth);
        Frames(2);
        Assert.True(agent.m_UID.m_IsCloaked);
    }

    // The grenade thrown on the ground beside the civilian.
    [Fact]
    public void AGrenadeThrownOnTheClickedGroundExplodesWhereItLandsAndHurtsTheCivilianBeside()
    {
        AgentAI agent = Game(_ => PlaceGround());
        CivilianAI civilian = Object.FindObjectOfType<CivilianAI>();
        int id = Records.m_AbilityThrowProjectile[0].m_ID;

        Press(agent, id);
        ClickAt(civilian.transform.position + Vector3.right * 2f);
        Frames(2);
        // The throw animation's event lets the grenade go.
        agent.AnimEvent("GrenadeThrown");
        Assert.True(Until(() => civilian.m_Health.GetHealth() < 100f, 600), "no blast");
        Assert.Empty(Thrown());
    }

    // A compound's spawn point, a node of the level's graph, is where the agent leaves the streets.
    [Fact]
    public void ReturnToBaseTakesTheAgentOutThroughTheNearestSpawnPoint()
    {
        AgentAI agent = Game(_ => CityAiTests.PlaceCompound(GroupID.Corporate));
        Object.FindObjectOfType<SpawnData>().gameObject.AddComponent<GraphNode>();
        Press(agent, Records.m_AbilityReturnToBase[0].m_ID);
        Assert.NotNull(agent.m_Stack.Find<StateReturnToBase>(true));
        Assert.True(Until(() => agent == null, 1200), "the agent stays out");
        Assert.Empty(Thrown());
    }

    // A node of the level's graph with a civilians' door (which the door's start links to its nearest node) lies nearer
    // than the spawn point: the agent still leaves through the spawn point.
    [Fact]
    public void ReturnToBasePassesOverANearerDoorNode()
    {
        AgentAI agent = Game(_ => CityAiTests.PlaceCompound(GroupID.Corporate));
        Vector3 near = new Vector3(-1f, 0f, agent.transform.position.z);
        GameObject node = new GameObject("GraphNode");
        node.transform.position = near;
        node.AddComponent<GraphNode>();
        Place("Door", near, go =>
        {
            Door door = go.GetComponent<Door>();
            door.m_IsCivDoor = true;
            door.m_Doors = new Transform[0];
            door.m_Lights = new Light[0];
            door.m_NeonLights = new NeonLight[0];
        }, typeof(UID), typeof(Animation), typeof(Door));
        Object.FindObjectOfType<SpawnData>().gameObject.AddComponent<GraphNode>();
        Frames(2);
        Assert.NotNull(node.GetComponent<CivDoorGraphNode>().GetDoor());
        Press(agent, Records.m_AbilityReturnToBase[0].m_ID);
        Assert.NotNull(agent.m_Stack.Find<StateReturnToBase>(true));
        Assert.True(Until(() => agent == null, 1200), "the agent stays out");
        Assert.Empty(Thrown());
    }

    // A dead agent's portrait on the HUD shows its respawn's price; clicked, it pays it and the agent is back.
    [Fact]
    public void ClickingADeadAgentsPortraitPaysItsRespawn()
    {
        AgentAI agent = Game();
        agent.m_Health.ForceKill();
        Assert.True(Until(() => agent.ShouldShowRespawnButton(), 60));
        MoneyManager money = Manager.GetMoneyManager();
        money.OffsetFunds(5000f);
        Frames(1);
        float funds = money.GetCurrentFunds(), price = agent.GetCurrentRespawnCost();

        AgentHudUi.GetAgentHudUi(agent.GetClass()).m_SelectorButton.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
        Assert.True(Until(() => !AgentAI.GetAgent(agent.GetClass()).m_Dead, 600), "the agent stays dead");
        Assert.Equal(funds - price, money.GetCurrentFunds());
        Assert.Empty(Thrown());
    }

    // A level's hardwireable device before the agent (a box that the pointer's ray meets), of the lowest level, which is
    // above the soldier's, and no generic player action: the soldier, selected by a click, wires it when the pointer
    // rests on it with Alt held (the player forcing the action) and the right click comes.
    [Fact]
    public void HardwiringTheClickedDeviceWiresItOnceTheInteractionIsDone()
    {
        AgentAI agent = Game();
        Hardwireable device = Place("Device", agent.transform.position + Vector3.forward * 2f, d =>
        {
            d.GetComponent<BasicInteractable>().m_IsGenericPlayerAction = false;
            Point(d.GetComponent<BasicInteractable>(), agent.transform.position);
        }, typeof(UID), typeof(BoxCollider), typeof(BasicInteractable), typeof(Hardwireable)).GetComponent<Hardwireable>();

        ClickAt(agent.transform.position);
        Input.SetKey(KeyCode.LeftAlt, true);
        ClickAt(device.transform.position, PointerEventData.InputButton.Right);
        Input.SetKey(KeyCode.LeftAlt, false);
        Assert.True(Until(() => device.IsHardwired, 900), "the device isn't wired");
        Assert.Empty(Thrown());
    }

    // A level's ATM before the agent, a box that the pointer's ray meets, which any agent may hack.
    static ATM PlaceAtm(AgentAI agent) => Place("ATM", agent.transform.position + Vector3.forward * 2f, a =>
    {
        a.GetComponent<Hackable>().m_hackerLevelRequired = 0;
        a.GetComponent<ATM>().m_ID = (int)ms_NextId;
        Point(a.GetComponent<BasicInteractable>(), agent.transform.position);
    }, typeof(UID), typeof(BoxCollider), typeof(Hackable), typeof(BasicInteractable), typeof(ATM)).GetComponent<ATM>();

    // The soldier selected by a click, the pointer resting on the ATM: a left click there selects as anywhere (nothing
    // is there to select) and uses nothing; the right click hacks it, through the generic interact, since no agent's HUD
    // carries the obsolete hack.
    [Fact]
    public void TheGenericInteractClickedOnAnAtmHacksIt()
    {
        AgentAI agent = Game();
        ATM atm = PlaceAtm(agent);
        AgentHudAbilityUi[] buttons = Manager.GetUIManager().UiCanvas.GetComponentsInChildren<AgentHudAbilityUi>(true);
        Assert.Contains(buttons, b => b.Ability is AbilityBasicInteract);
        Assert.DoesNotContain(buttons, b => b.Ability is AbilityHackTarget);

        ClickAt(agent.transform.position);
        Assert.True(agent.IsSelected());
        ClickAt(atm.transform.position);
        Frames(60);
        Assert.False(agent.IsSelected());
        Assert.True(agent.m_Abilities.GetAbility(1348).IsReady());
        Assert.False(atm.m_IsHacked);

        ClickAt(agent.transform.position);
        ClickAt(atm.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => atm.m_IsHacked, 600), "the ATM is not hacked");
        Assert.Empty(Thrown());
    }

    // The soldier selected by a click, the generic interact pressed on the HUD, then the pointer crossing bare ground
    // (which lets the interact go) to the ATM, where it rests (which takes it up again), and the right click.
    [Fact]
    public void TheInteractPressedOnTheHudLetGoOverTheGroundHacksTheAtmOnTheRightClick()
    {
        AgentAI agent = Game(_ => PlaceGround());
        ATM atm = PlaceAtm(agent);
        Ability interact = agent.m_Abilities.GetAbility(1348);

        ClickAt(agent.transform.position);
        Press(agent, 1348);
        Assert.True(interact.IsPrepped());
        PointAt(atm.transform.position + Vector3.left * 4f);
        Assert.True(interact.IsReady());
        ClickAt(atm.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => atm.m_IsHacked, 600), "the ATM is not hacked");
        Assert.Empty(Thrown());
    }

    // The sky drop removed from the soldier no longer follows the funds: spent below its cost, they leave it as it was.
    [Fact]
    public void ASkyDropRemovedFromItsAgentNoLongerFollowsTheFunds()
    {
        AgentAI agent = Game();
        Ability skyDrop = agent.m_Abilities.RemoveAbility(Records.m_AbilitySkyDrop[0].m_ID);
        Assert.True(skyDrop.IsEnabled);
        Manager.GetMoneyManager().SetCurrentFunds(0f);
        Frames(2);
        Assert.True(skyDrop.IsEnabled);
        Assert.Empty(Thrown());
    }
}
