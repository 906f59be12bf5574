using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.ui.EventPopUp;
using Assets.Scripts.ui.Mail;
using UnityEngine;
using Messaging;
using Xunit;

// The game's screens, started as the host does and driven through their own buttons and calls.
public class ScreensTests : GameTest
{
    public ScreensTests()
    {
        // The default keys are taken once a run, from the first options loaded: let them be the scene's DebugOptions'.
        typeof(DebugOptions).GetField("m_DefaultKeys", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public override void Dispose()
    {
        base.Dispose();
        if (m_User != null)
            Directory.Delete(SaveGame.GetUserFolder(m_User), true);
    }

    // A new user's new game, started on the login and configure pages as a player starts one (no runner hands anything
    // out), with the level's beacon; returns the agent that spawns there. The user's folder goes with the test.
    string m_User;

    AgentAI StartNewGame()
    {
        m_User = "Screens " + Guid.NewGuid().ToString("N").Substring(0, 6);
        bool placed = false;
        Scenes.Run(3000, () =>
        {
            placed = placed || (Manager.Exists() && PlaceLevel() != null);
            return AgentAI.GetAgents().Count > 0 && GameUp();
        }, new[] { "LOGIN", "SINGLE", "NEW_USER", "CONFIRM", "COLOR", "LOGO", "INITIALIZE" }, new[] { m_User });
        return AgentAI.GetAgents()[0];
    }

    [Fact]
    public void ANewUsersColourAndLogoPickedOnTheConfigurePageLetInitializeStartAGame()
    {
        StartNewGame();
        Assert.True(Manager.ptr.GameInProgress);
        UserConfiguration saved = SaveGame.GetUser(m_User).UserConfiguration;
        Assert.Contains(saved.UserColor, SrColors.CompanyColors);
        Assert.Equal("Blank", saved.Logo);
    }

    // A level's terminal whose use earns XP, more as the game progresses: in a new game, with none, the agent who uses it
    // earns XP.
    [Fact]
    public void AnAgentUsingATerminalInANewGameEarnsItsXP()
    {
        AgentAI agent = StartNewGame();
        BasicInteractable terminal = Place("Terminal", agent.transform.position + Vector3.forward * 2f, t =>
        {
            Point(t.GetComponent<BasicInteractable>(), agent.transform.position);
            t.GetComponent<BI_XP>().m_XPProgression0 = 100f;
            t.GetComponent<BI_XP>().m_XPProgression1 = 200f;
        }, typeof(UID), typeof(BasicInteractable), typeof(BI_XP)).GetComponent<BasicInteractable>();
        agent.PushStateBasicInteract(terminal, true, false, MoveType.RUN);
        Assert.True(Until(() => Manager.GetSkillManager().GetAgentSkillData(agent.GetClass()).m_XP > 0f));
    }

    [Fact]
    public void AKeyRemappedOnTheOptionsPageIsSavedAndLoadedBack()
    {
        Scenes.Run(3000, () => Menu != null && Menu.UserLoginUi.gameObject.activeInHierarchy, "LOGIN");
        Menu.ShowSystem();
        Menu.SystemPanelUi.ShowOptions();
        KeyboardMappingListElementUi zoomIn = null;
        Assert.True(Until(() => (zoomIn = UnityEngine.Object.FindObjectsOfType<KeyboardMappingListElementUi>().FirstOrDefault(row => row.KeyRemap.m_ID == "ZoomIn")) != null));
        Click(zoomIn.m_KeyCodeButton.Button);
        // The new key must have a name: the empty localisation sheet names none but "=".
        PressKey(KeyCode.Equals);
        Click(zoomIn.GetComponentInParent<KeyboardMappingListUi>().m_SaveButton.Button);

        DebugOptions.LoadOptions();
        Manager.GetKeyRemapper().Init();
        Assert.Equal(KeyCode.Equals, Manager.GetKeyRemapper().m_KeyLookup["ZoomIn"].m_Key);
        Assert.Equal(KeyCode.PageDown, Manager.GetKeyRemapper().m_KeyLookup["ZoomOut"].m_Key);
    }

    [Fact]
    public void AResearchStartedOnTheResearchPageAwardsItsBlueprintAndItsMessageBringsThePageBack()
    {
        StartNewGame();
        // Scene 1's prototype, which the player can research from the start.
        ItemManager.ItemData item = Manager.GetItemManager().GetAllItems().Single(i => i.CanBeResearch());
        Assert.False(item.PlayerHasBlueprints);
        Manager.Command(Manager.ManagerCommands.ShowResearch, null);
        Assert.True(Until(() => Menu.ItemResearchUi.IsVisible()));
        Click(Menu.ItemResearchUi.ResearchButton);
        Assert.True(item.IsResearching());

        // The game is paused while the menu is up; the debug multiplier shortens the research to seconds.
        DebugOptions.Get().m_DEBUG_ResearchMul = 1000f;
        Manager.GetUIManager().DoToggleMainMenu();
        Assert.True(Until(() => item.PlayerHasBlueprints));
        Assert.True(item.ResearchComplete);
        Assert.False(item.IsResearching());
        EventPopUpListElementUi message = null;
        Assert.True(Until(() => (message = UnityEngine.Object.FindObjectsOfType<EventPopUpListElementUi>().FirstOrDefault(row => row.m_MessageText.text.Contains("RESEARCH_COMPLETE_MSG"))) != null));
        Assert.False(Menu.IsVisible());
        Click(message.m_Button);
        Assert.True(Until(() => Menu.ItemResearchUi.IsVisible()));
    }

    [Fact]
    public void ADeliveredMessageIsListedOnTheMailPageAndOpensFromItsRow()
    {
        StartNewGame();
        // Scene 1's story message, delivered.
        GameMessage message = Manager.GetMessageManager().AllMessages().Single();
        Manager.GetMessageManager().DeliverMessage(message);

        Manager.GetUIManager().ShowMail();
        MailPanelUi mail = Menu.MailPanelUi;
        ListElementUi<GameMessageData> row = null;
        Assert.True(Until(() => (row = UnityEngine.Object.FindObjectsOfType<ListElementUi<GameMessageData>>().FirstOrDefault()) != null));
        Click(row.m_Button);
        Assert.Contains(message.m_MessageHeadingToken, mail.MailMessageUi.m_MessageHeading.text);
        Assert.True(Manager.GetMessageManager().GetMessageData(message.MessageId).IsRead());
        Assert.Empty(Thrown());
    }
}
