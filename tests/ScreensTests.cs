using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.ui.EventPopUp;
using Assets.Scripts.ui.Mail;
using UnityEngine;
using UnityEngine.EventSystems;
using Messaging;
using Xunit;

// The game's screens, started as the host does and driven through their own buttons and calls.
public class ScreensTests : GameTest
{
    // The user that the test made, whose folder goes with it.
    string m_User;
    // The frames that the intro of its new game was up.
    int m_Intro;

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
    // out), with the level's beacon; returns the agent that spawns there.
    AgentAI StartNewGame()
    {
        m_User = "Screens " + Guid.NewGuid().ToString("N").Substring(0, 6);
        bool placed = false;
        Scenes.Run(3000, () =>
        {
            placed = placed || (Manager.Exists() && PlaceLevel() != null);
            m_Intro += GameObject.Find("Intro(Clone)") != null ? 1 : 0;
            return AgentAI.GetAgents().Count > 0 && GameUp();
        }, new[] { "LOGIN", "SINGLE", "NEW_USER", "CONFIRM", "COLOR", "LOGO", "INITIALIZE" }, new[] { m_User });
        return AgentAI.GetAgents()[0];
    }

    [Fact]
    public void ANewUsersColourAndLogoPickedOnTheConfigurePageLetInitializeStartAGameAfterTheIntro()
    {
        StartNewGame();
        Assert.True(Manager.ptr.GameInProgress);
        // The intro, of a second, is up for its length (60 frames).
        Assert.InRange(m_Intro, 60, 62);
        UserConfiguration saved = SaveGame.GetUser(m_User).UserConfiguration;
        Assert.Contains(saved.UserColor, SrColors.CompanyColors);
        Assert.Equal("Blank", saved.Logo);
    }

    // A level's terminal whose use earns XP, more as the game progresses, two metres before the soldier (a box that the
    // pointer's ray meets): in a new game, with none, the soldier selected by a click on it, the pointer resting on the
    // terminal and a right click send it to use the terminal, and it earns XP.
    [Fact]
    public void AnAgentUsingATerminalInANewGameEarnsItsXP()
    {
        AgentAI agent = StartNewGame();
        BasicInteractable terminal = Place("Terminal", agent.transform.position + Vector3.forward * 2f, t =>
        {
            Point(t.GetComponent<BasicInteractable>(), agent.transform.position);
            t.GetComponent<BI_XP>().m_XPProgression0 = 100f;
            t.GetComponent<BI_XP>().m_XPProgression1 = 200f;
        }, typeof(UID), typeof(BoxCollider), typeof(BasicInteractable), typeof(BI_XP)).GetComponent<BasicInteractable>();
        ClickAt(agent.transform.position);
        ClickAt(terminal.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => Manager.GetSkillManager().GetAgentSkillData(agent.GetClass()).m_XP > 0f));
        Assert.Empty(Thrown());
    }

    // A terminal that skips to the next one when that one is free: the agent uses the next one, which alone counts it as
    // its user while it does, and neither counts it once done.
    [Fact]
    public void AnAgentSentToATerminalThatSkipsToAFreeNextOneUsesThatOneAndLeavesBothUnused()
    {
        AgentAI agent = StartWithTheLevel(null, a => a.m_Stack.IsEmpty());
        BasicInteractable[] terminals = Enumerable.Range(1, 2).Select(i => Place("Terminal", agent.transform.position + Vector3.forward * i,
            t => Point(t.GetComponent<BasicInteractable>(), agent.transform.position), typeof(UID), typeof(BasicInteractable)).GetComponent<BasicInteractable>()).ToArray();
        terminals[0].m_Next = terminals[1];
        terminals[0].m_SkipToNextIfAvailable = true;
        agent.PushStateBasicInteract(terminals[0], true, false, MoveType.RUN);
        Assert.Same(terminals[1], agent.m_Stack.Find<StateBasicInteraction>().m_Target);
        Assert.Equal((0, 1), (terminals[0].m_Using, terminals[1].m_Using));
        Assert.True(Until(() => agent.m_Stack.Find<StateBasicInteraction>() == null, 600));
        Assert.Equal((0, 0), (terminals[0].m_Using, terminals[1].m_Using));
        Assert.Empty(Thrown());
    }

    [Fact]
    public void AKeyRemappedOnTheOptionsPageIsSavedAndLoadedBack()
    {
        Scenes.Run(3000, () => Menu != null && Menu.SystemPanelUi.OptionsMenuPanelUi.IsVisible(), "LOGIN", "SYSTEM", "OPTIONS");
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
        GameMessage message = Manager.GetMessageManager().FindMessageWithHeadingToken("STORY_TUTE_FAST_TRAVEL_TITLE");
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

    [Fact]
    public void TheSystemPagesExitInAGameAsksFirstThenLogsOutToTheLogin()
    {
        StartNewGame();
        Click(Manager.GetUIManager().GetToggleMainMenuButton());
        Click(Page(Menu, "SYSTEM"));
        Assert.True(Until(() => Menu.SystemPanelUi.m_ExitToMainMenuButton.gameObject.activeInHierarchy));
        Click(Menu.SystemPanelUi.m_ExitToMainMenuButton);
        Assert.True(Until(() => Manager.GetUIManager().InputBoxUi.isActiveAndEnabled));
        Assert.True(Manager.ptr.GameInProgress);
        Click(Manager.GetUIManager().InputBoxUi.OkButton);
        Assert.True(Until(() => Menu.UserLoginUi.GameModePanelUi.IsVisible(), 3000));
        Assert.Null(SaveGame.CurrentUser);
        Assert.Empty(Thrown());
    }

    // A menu's selection button for its page that shows the label, once it is up.
    static UnityEngine.UI.Button Page(Assets.Scripts.ui.MainMenu.ParentMenuPanelUi menu, string label)
    {
        MenuSelectionButton button = null;
        Assert.True(Until(() => (button = menu.MenuSelectionButtons.FirstOrDefault(b => b.MenuButtonText.text == label && b.gameObject.activeInHierarchy)) != null));
        return button.GetComponent<UnityEngine.UI.Button>();
    }

    static T Row<T>(Func<T, bool> which) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(which);

    [Fact]
    public void SubtitlesAndTheLanguagePickedOnTheOptionsPageAreSavedAndReadBackAtTheNextStart()
    {
        // The options (and the user) go to a data folder of this test, not to the user's own.
        string dataHome = Directory.CreateTempSubdirectory("testoptions-").FullName, oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            // From a running game, by clicks alone: the HUD's button that opens the main menu, its system page, the options.
            StartNewGame();
            Click(Manager.GetUIManager().GetToggleMainMenuButton());
            Click(Page(Menu, "SYSTEM"));
            Click(Page(Menu.SystemPanelUi, "OPTIONS"));
            OptionDataListElementUi row = null;
            Assert.True(Until(() => (row = Row<OptionDataListElementUi>(r => r.GetItemData() is SubMenuOptionData sub && sub.OptionGroup == OptionGroup.Subtitles)) != null));
            Click(row.m_Button);
            Assert.True(Until(() => (row = Row<OptionDataListElementUi>(r => r.GetItemData().OptionName.EndsWith("SubtitlesOn"))) != null));
            Click(row.m_Button);
            Click(Row<LanguageListElementUi>(r => r.GetItemData() == TextManager.Language.GE).m_Button);
            Assert.Equal(TextManager.Language.GE, TextManager.GetLanguage());
            // Leaving the page saves the options.
            Click(Page(Menu.SystemPanelUi, "SETTINGS"));
            Assert.True(Until(() => Menu.SystemPanelUi.SettingsPanelUi.IsVisible()));
            Assert.Equal("SETTINGS", Menu.SystemPanelUi.m_SubSystemTitle.text);

            Assert.Empty(Thrown());
            // The user quits and starts the game again (in a new process, whose statics start afresh; the torn down game's
            // log goes with the old process).
            Application.Quit();
            EngineLoop.Reset();
            m_Log.GetStringBuilder().Clear();
            Manager.ApplicationQuitting = false;
            Scenes.Run(3000, () => Menu != null);
            Assert.Equal(1, DebugOptions.GetUser().m_Subtitles);
            Assert.Equal(TextManager.Language.GE, TextManager.GetLanguage());
            Assert.Empty(Thrown());
        }
        finally
        {
            // The next tests start in the system's language, with the folder gone.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            Directory.Delete(dataHome, true);
            m_User = null;
        }
    }

    // The player's earlier choice of quality, 1, stored; 3 chosen live, then 1 again: the quality goes back to 1.
    [Fact]
    public void AQualityLevelChosenLiveThenTheFormerOneAgainGoesBackToIt()
    {
        Scenes.Run(3000, () => Menu != null);
        int was = QualitySettings.GetQualityLevel(), stored = DebugOptions.GetConfiguredQualityLevel();
        PlayerPrefs.SetInt(DebugOptions.GraphicsQualityKey, 1);
        try
        {
            DebugOptions.DoSetQualityLevel(3);
            DebugOptions.DoSetQualityLevel(1);
            Frames(1);
            Assert.Equal((1, 1), (QualitySettings.GetQualityLevel(), DebugOptions.GetConfiguredQualityLevel()));
        }
        finally
        {
            QualitySettings.SetQualityLevel(was);
            PlayerPrefs.SetInt(DebugOptions.GraphicsQualityKey, stored);
        }
    }

    [Fact]
    public void AClickOnTheMapPageWithThePingToggledOnPlacesACustomPingOnTheGround()
    {
        StartWithTheLevel(beacon => PlaceGround());
        Manager.GetUIManager().ShowMissionScreen();
        Assert.True(Until(() => Menu.MapPanelUi.IsVisible()));
        Menu.MapPanelUi.SetCustomPingToggle.Toggle.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        // A click right of the middle of the map view, whose camera looks down on the game camera's target: the ping is on
        // the ground east of it.
        Vector2 at = (Vector2)Menu.MapPanelUi.MapCameraViewUi.transform.position + new Vector2(10f, 0f);
        Menu.MapPanelUi.MapCameraViewUi.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = at, pressPosition = at });
        Assert.True(Until(() => MapPing.Get().CustomPing != null, 10));
        Vector3 target = Manager.GetCamera().m_target, ping = MapPing.Get().CustomPing.transform.position;
        Assert.True(ping.x > target.x);
        Assert.Equal(target.z, ping.z, 3);
        Assert.Equal(0f, ping.y, 3);
        Assert.Empty(Thrown());
    }
}
