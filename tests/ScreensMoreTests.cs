using System;
using System.Linq;
using Assets.Scripts.ui.LoadOut;
using Assets.Scripts.ui.LoadOut.Gear;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// More of the game's screens (quests, loadout, cloning, wardrobe, district mail) and the progression and price rules, in
// a game started as the host does with an agent at a level's beacon.
public class ScreensMoreTests : GameTest
{
    static MoneyManager Money => Manager.GetMoneyManager();

    // A single-player game whose agent stands at the level's beacon, in range of it.
    static AgentAI StartWithAnAgent(QuestElement quests = null)
    {
        Scenes.BaseQuest = quests;
        AgentAI agent = StartWithTheLevel(null, a => GameUp() && a.IsInRangeOfRelay());
        Assert.True(agent.IsInRangeOfRelay());
        return agent;
    }

    // The main menu opened from the game, on its loadout page.
    internal static void OpenLoadout()
    {
        Manager.GetUIManager().DoToggleMainMenu();
        Assert.True(Until(() => Menu.IsVisible()));
        Menu.ShowLoadOut();
        Assert.True(Until(() => Menu.MainLoadOutMenuUi.IsVisible()));
    }

    static ListElementUi<T> Row<T>(T data) where T : class
    {
        ListElementUi<T> row = null;
        Assert.True(Until(() => (row = UnityEngine.Object.FindObjectsOfType<ListElementUi<T>>().FirstOrDefault(r => r.GetItemData() == data)) != null));
        return row;
    }

    [Fact]
    public void AMissionCompletedInPlayReachesTheDebriefPaysItsRewardAndOpensInMissionControl()
    {
        // A level's story: a mission done once the soldier is picked in the loadout, whose completion pays cash.
        GameObject level = new GameObject("Quests");
        level.SetActive(false);
        QuestElement story = Step<QuestElement>("Story", level.transform, 1, true);
        QuestElement template = Step<QuestElement>("Mission", story.transform, 2, true);
        template.m_Title = "MISSION";
        Step<QCompleteQuest>("Done", Step<QWaitForAgentSelected>("PickSoldier", template.transform, 3, true).transform, 4, false);
        QGiveCash reward = Step<QGiveCash>("Reward", template.transform, 5, false);
        reward.m_Cash = 500f;
        template.m_CompleteElements.Add(reward.transform);
        Assert.Equal(AgentAI.AgentClass.Soldier, StartWithAnAgent(story).GetClass());
        QuestElement mission = Manager.GetQuestManager().GetQuestElement(2);
        float funds = Money.GetCurrentFunds();

        Manager.GetUIManager().DoToggleMainMenu();
        Assert.True(Until(() => Menu.IsVisible()));
        Menu.ShowLoadOut();
        MissionDebriefUi debrief = Manager.GetUIManager().MissionDebriefUi;
        Assert.True(Until(() => debrief.isActiveAndEnabled));
        Assert.True(mission.IsCompleted());
        Assert.Same(mission, debrief.SelectedQuest);
        Assert.Contains("MISSION", debrief.m_SelectedQuestTitle.text);
        Assert.Equal(funds + 500f, Money.GetCurrentFunds());

        Click(debrief.m_MissionControlButton.Button);
        Assert.True(Until(() => Menu.MapPanelUi.IsVisible()));
        Assert.False(debrief.isActiveAndEnabled);
        Assert.Same(mission, Manager.GetQuestManager().GetCurrentDisplayQuestElement());
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<QuestDescriptionDataUi>(), row => row.GetItemData().m_LocTitle.Contains("REWARD_TITLE"));
    }

    [Fact]
    public void GearBoughtOnTheLoadoutPageTakesItsPriceAndIsEquippedThenRemovedIntoStockAndNoAgentBuysNothing()
    {
        AgentAI agent = StartWithAnAgent();
        Items items = agent.GetItems();
        // Scene 1's gear, which adds to its wearer's health.
        ItemManager.ItemData gear = Manager.GetItemManager().GetAllItems().First(i => i.m_Slot == ItemSlotTypes.Gear);
        float funds = Money.GetCurrentFunds();
        float health = agent.m_Health.GetMaxHealth(agent.m_Modifiers);
        OpenLoadout();
        Menu.MainLoadOutMenuUi.ShowGear();
        GearPanelUi page = Menu.MainLoadOutMenuUi.m_GearPanelUi;
        Assert.True(Until(() => page.IsVisible()));

        Click(Row(gear).m_Button);
        Click(page.ActionButton);
        Assert.True(Until(() => items.GetEquippedItem(ItemSlotTypes.Gear, 0) == gear));
        Assert.Equal(funds - gear.GetCost(), Money.GetCurrentFunds());
        Assert.Equal(health + 50f, agent.m_Health.GetMaxHealth(agent.m_Modifiers));

        // Its slot shows it equipped, and the button now takes it off, into stock.
        Click(page.GetComponentsInChildren<ItemSlotUi>().First(slot => slot.ItemSlotIndex == 0).m_ButtonContainer.UiPrefabInstance.GetComponent<Button>());
        Click(page.ActionButton);
        Assert.True(Until(() => items.GetEquippedItem(ItemSlotTypes.Gear, 0) == null));
        Assert.Equal(1, gear.Count);

        Menu.MainLoadOutMenuUi.OnAgentSelected(AgentAI.AgentClass.NONE);
        Assert.False(page.ActionButton.interactable);
        Assert.False(Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().AquireItem(gear));
        Assert.Equal(funds - gear.GetCost(), Money.GetCurrentFunds());
    }

    [Fact]
    public void TheRifleIsBoughtAndEquippedOnTheWeaponsPage()
    {
        Items items = StartWithAnAgent().GetItems();
        ItemManager.ItemData rifle = Manager.GetItemManager().GetAllItems().First(i => i.m_Slot == ItemSlotTypes.Weapon);
        float funds = Money.GetCurrentFunds();
        OpenLoadout();
        Menu.MainLoadOutMenuUi.ShowWeapons();
        Assets.Scripts.ui.LoadOut.Weapons.WeaponsPanelUi page = Menu.MainLoadOutMenuUi.m_WeaponsPanelUi;
        Assert.True(Until(() => page.IsVisible()));

        Click(Row(rifle).m_Button);
        Click(page.ActionButton);
        Assert.True(Until(() => items.GetEquippedItem(ItemSlotTypes.Weapon, 0) == rifle));
        Assert.Equal(funds - rifle.GetCost(), Money.GetCurrentFunds());
    }

    // A level's weapon toggle tutorial, started with the soldier's rifle put away, waits for the player to draw it, and is
    // then done.
    [Fact]
    public void TheWeaponToggleTutorialWaitsForThePlayerToDrawTheRifle()
    {
        AgentAI agent = CombatTests.Armed(StartWithAnAgent());
        GameObject tutorial = Place("WeaponToggleTutorial", Vector3.zero, null, typeof(WeaponToggleTutorial));
        Frames(30);
        Assert.True(tutorial.activeSelf);
        Manager.LocalPlayer.ClientToggleWeapon(agent.GetNID());
        Assert.True(Until(() => !tutorial.activeSelf, 120));
        Assert.Empty(Thrown());
    }

    [Fact]
    public void AnAgentLeftOnTheCloningScreenWithANewCloneIsAskedToApplyItAndComesBackAsTheClone()
    {
        AgentAI agent = StartWithAnAgent();
        // The player scans the level's civilian, which becomes a cloneable.
        CloneableData civilian = Manager.GetCloneManager().AddCloneable(UnityEngine.Object.FindObjectOfType<CivilianAI>());
        Manager.GetUIManager().ShowCloneScreen();
        Assert.True(Until(() => Menu.MainLoadOutMenuUi.m_ClonePanelUi.IsVisible()));
        Click(Row(civilian).m_Button);

        Manager.GetUIManager().DoToggleMainMenu();
        Assert.True(Until(() => Manager.GetUIManager().InputBoxUi.isActiveAndEnabled));
        Click(Manager.GetUIManager().InputBoxUi.OkButton);
        AgentAI clone = null;
        Assert.True(Until(() => (clone = AgentAI.GetAgent(agent.GetClass())) != agent && clone != null && Manager.GetUIManager().GameUiVisible()));
        Assert.Equal(civilian.Id, clone.CurrentCloneableId);
        Assert.False(Menu.IsVisible());
    }

    // The page lists its styles and shows the one chosen; scene 1's second clothes palette, applied, dresses the agent.
    [Fact]
    public void AColourPaletteAppliedOnTheOutfitPageDressesTheAgentInItOnceTheScreenCloses()
    {
        AgentAI agent = StartWithAnAgent();
        WardrobeManager wardrobes = Manager.GetWardrobeManager();
        WardrobeManager.ColorPallet red = wardrobes.m_ClothesColorPallets[1];
        Manager.GetUIManager().ShowCloneScreen();
        ClonePanelUi page = Menu.MainLoadOutMenuUi.m_ClonePanelUi;
        Assert.True(Until(() => page.IsVisible()));
        string none = ClonePanelUi.StyleName(WardrobeManager.AccessoryOptions.None);
        ListElementUi<string>[] styles = null;
        Assert.True(Until(() => (styles = page.AccessoryItemsListUi.GetComponentsInChildren<ListElementUi<string>>()).Length == 3));
        Click(styles.Single(row => row.GetItemData() == none).m_Button);
        Assert.Equal(none, page.SelectedStyleText.text);

        Click(Row(red).m_Button);
        Assert.Equal(Color.red, page.SelectedPrimaryColor.color);
        Assert.True(page.AssignButton.gameObject.activeInHierarchy);
        Click(page.AssignButton);
        Manager.GetUIManager().DoToggleMainMenu();
        AgentAI dressed = null;
        Assert.True(Until(() => (dressed = AgentAI.GetAgent(agent.GetClass())) != agent && dressed != null && dressed.m_Wardrobe.IsBuilt()));
        Assert.Equal(wardrobes.GetColorPaletteIndex(red), dressed.NextClothingPalette);
        Assert.Equal(Color.red, dressed.m_Wardrobe.GetBodyData().m_UpperPrimaryColor);
    }

    [Fact]
    public void ProgressionIsTheShareEarnedBonusesOnTheLastBitReadBackAndARespawnNeedsItsPriceInFunds()
    {
        AgentAI agent = StartWithAnAgent();
        // The runner gives each agent every level and every blueprint; the XP that trickles between agents reaches no
        // agent class NONE. The total is taken at the start, before the skills come with the game: the items' prototypes
        // and blueprints not owned then; what is earned since counts the agents' levels too.
        Assert.Equal(0, Manager.GetSkillManager().GetAgentSkillData(AgentAI.AgentClass.NONE).m_CurrentLevel);
        ItemManager items = Manager.GetItemManager();
        Assert.Equal((items.GetCurrentProgression() + Manager.GetSkillManager().GetCurrentProgression()) / (float)items.GetTotalProgression(), ProgressionManager.progression);

        ProgressionManager progression = Manager.GetProgressionManager();
        ProgressionManager.BonusType last = ProgressionManager.BonusType.COUNT - 1;
        progression.SetGlobalBonus(last);
        progression.SetDistrictBonus(last, District.Industrial);
        progression.SetFactionBonus(last, GroupID.Police);
        Assert.True(progression.HasGlobalBonus(last));
        Assert.True(progression.HasDistrictBonus(last, District.Industrial));
        Assert.True(progression.HasFactionBonus(last, GroupID.Police));

        agent.Death(1f);
        Assert.True(agent.GetCurrentRespawnCost() > Money.GetCurrentFunds());
        Assert.False(agent.CanRespawnWithCost());
        Money.OffsetFunds(agent.GetCurrentRespawnCost());
        Assert.True(agent.CanRespawnWithCost());
    }

    // The hijack gives the civilian a return to base as a cloneable, pressed on its HUD.
    [Fact]
    public void AHijackedCivilianReturnedToBaseBecomesACloneThatTheCloneScreenOffers()
    {
        AgentAI agent = Game();
        CivilianAI civilian = UnityEngine.Object.FindObjectOfType<CivilianAI>();
        AbilityHijack.AbilityData record = Manager.GetAbilityManager().m_AbilityHijack[0];
        Press(agent, record.m_ID);
        ClickAt(civilian.transform.position);
        Assert.True(Until(() => civilian.m_UID.m_IsHijacked, 600));
        Frames(2);
        int clones = Manager.GetCloneManager().GetCloneablesCount();

        Press(civilian, Manager.GetAbilityManager().m_AbilityReturnToBase.Single(r => r.m_ReturnAsCloneable).m_ID);
        Assert.Equal(clones + 1, Manager.GetCloneManager().GetCloneablesCount());
        CloneableData clone = Manager.GetCloneManager().GetCloneableDataList().Last();
        Assert.False(civilian.m_UID.m_IsHijacked);
        // The message that tells of it opens the clone screen, which lists the clone.
        Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi message = null;
        Assert.True(Until(() => (message = UnityEngine.Object.FindObjectsOfType<Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi>().FirstOrDefault(m => m.m_MessageText.text.Contains("CLONE_ADDED"))) != null));
        Click(message.m_Button);
        Assert.True(Until(() => Menu.MainLoadOutMenuUi.m_ClonePanelUi.IsVisible()));
        Row(clone);
        Assert.Empty(Thrown());
    }

    // Two terminals of the level's district (none, without compounds): each delivers the district's next message once
    // used, and no sooner is the district's mail all delivered.
    [Fact]
    public void EachDistrictTerminalUsedDeliversTheDistrictsNextMessageWhichTheMailPageLists()
    {
        AgentAI agent = StartWithAnAgent();
        MessageManager messages = Manager.GetMessageManager();
        BasicInteractable[] terminals = new BasicInteractable[2];
        for (int i = 0; i < 2; i++)
            terminals[i] = Place("DistrictTerminal", agent.transform.position + Vector3.forward * (i + 1), t =>
            {
                t.GetComponent<PGuid>().Generate();
                Point(t.GetComponent<BasicInteractable>(), agent.transform.position);
            }, typeof(UID), typeof(PGuid), typeof(BasicInteractable), typeof(Manager).Assembly.GetType("BI_DeliverDistrictMessage")).GetComponent<BasicInteractable>();
        Assert.False(messages.AllDistrictMessagesDelivered(District.NONE));

        for (int i = 0; i < 2; i++)
        {
            int delivered = messages.GetDeliveredMessages().Count;
            agent.PushStateBasicInteract(terminals[i], true, false, MoveType.RUN);
            Assert.True(Until(() => messages.GetDeliveredMessages().Count > delivered, 600));
            Assert.Equal(delivered + 1, messages.GetDeliveredMessages().Count);
        }
        Assert.True(messages.AllDistrictMessagesDelivered(District.NONE));
        // Both on the mail page, under their story line (the tutorial's message, id 1, is not delivered).
        Manager.GetUIManager().ShowMail();
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<ListElementUi<GameMessageData>>().Count(r => r.GetItemData().m_GameMessageId > 1) == 2));
        Assert.Empty(Thrown());
    }
}
