using System;
using System.Collections.Generic;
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
    public ScreensTests()
    {
        // The default keys are taken once a run, from the first options loaded: let them be the scene's DebugOptions'.
        typeof(DebugOptions).GetField("m_DefaultKeys", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void ANewUsersColourAndLogoPickedOnTheConfigurePageLetInitializeStartAGame()
    {
        string name = "Screens " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Scenes.Run(3000, () => Manager.Exists() && Manager.ptr.GameInProgress, new[] { "LOGIN", "SINGLE", "NEW_USER", "CONFIRM", "COLOR", "LOGO", "INITIALIZE" }, new[] { name });
        Assert.True(Manager.ptr.GameInProgress);
        UserConfiguration saved = SaveGame.GetUser(name).UserConfiguration;
        Assert.Contains(saved.UserColor, SrColors.CompanyColors);
        Assert.Equal("Blank", saved.Logo);
        Directory.Delete(SaveGame.GetUserFolder(name), true);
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

    static void StartSinglePlayer()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        Scenes.Run(3000, GameUp);
        // The runner hands out every blueprint in the frame after the game starts.
        Frames(2);
    }

    [Fact]
    public void AResearchStartedOnTheResearchPageAwardsItsBlueprintAndItsMessageBringsThePageBack()
    {
        StartSinglePlayer();
        ItemManager.ItemData item = new ItemManager.ItemData { m_ID = 901, m_Slot = ItemSlotTypes.Gear, m_PlayerHasPrototype = true, m_AbilityIDs = new List<int>() };
        Manager.GetItemManager().GetAllItems().Add(item);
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
        StartSinglePlayer();
        // A level's story line with one message, under the message manager.
        GameObject stories = new GameObject("Stories");
        stories.transform.SetParent(Manager.GetMessageManager().transform);
        StoryLine story = new GameObject("Story").AddComponent<StoryLine>();
        story.transform.SetParent(stories.transform);
        story.m_StoryLineTitleToken = "STORY_TITLE";
        GameMessage message = new GameObject("Message").AddComponent<GameMessage>();
        message.transform.SetParent(story.transform);
        message.m_MessageHeadingToken = "MESSAGE_HEADING";
        message.m_MessageToken = "MESSAGE_TEXT";
        message.MessageId = 1;
        Manager.GetMessageManager().m_Stories = stories;
        Manager.GetMessageManager().DeliverMessage(message);

        Manager.GetUIManager().ShowMail();
        MailPanelUi mail = Menu.MailPanelUi;
        ListElementUi<GameMessageData> row = null;
        Assert.True(Until(() => (row = UnityEngine.Object.FindObjectsOfType<ListElementUi<GameMessageData>>().FirstOrDefault()) != null));
        Click(row.m_Button);
        Assert.Contains("MESSAGE_HEADING", mail.MailMessageUi.m_MessageHeading.text);
        Assert.True(Manager.GetMessageManager().GetMessageData(1).IsRead());
    }

    static UnityEngine.UI.Button SystemPage(string label) => Menu.SystemPanelUi.MenuSelectionButtons.First(b => b.MenuButtonText.text == label).GetComponent<UnityEngine.UI.Button>();

    static T Row<T>(Func<T, bool> which) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(which);

    [Fact]
    public void SubtitlesAndTheLanguagePickedOnTheOptionsPageAreSavedAndReadBackAtTheNextStart()
    {
        try
        {
            Scenes.Run(3000, () => Menu != null && Menu.UserLoginUi.gameObject.activeInHierarchy, "LOGIN");
            Menu.ShowSystem();
            Assert.True(Until(() => Menu.SystemPanelUi.IsVisible()));
            Click(SystemPage("OPTIONS"));
            OptionDataListElementUi row = null;
            Assert.True(Until(() => (row = Row<OptionDataListElementUi>(r => r.GetItemData() is SubMenuOptionData sub && sub.OptionGroup == OptionGroup.Subtitles)) != null));
            Click(row.m_Button);
            Assert.True(Until(() => (row = Row<OptionDataListElementUi>(r => r.GetItemData().OptionName.EndsWith("SubtitlesOn"))) != null));
            Click(row.m_Button);
            Click(Row<LanguageListElementUi>(r => r.GetItemData() == TextManager.Language.GE).m_Button);
            Assert.Equal(TextManager.Language.GE, TextManager.GetLanguage());
            // Leaving the page saves the options.
            Click(SystemPage("SETTINGS"));
            Assert.True(Until(() => Menu.SystemPanelUi.SettingsPanelUi.IsVisible()));
            Assert.Equal("SETTINGS", Menu.SystemPanelUi.m_SubSystemTitle.text);

            // The user quits and starts the game again (in a new process, whose statics start afresh).
            Application.Quit();
            EngineLoop.Reset();
            Manager.ApplicationQuitting = false;
            Scenes.Run(3000, () => Menu != null);
            Assert.Equal(1, DebugOptions.GetUser().m_Subtitles);
            Assert.Equal(TextManager.Language.GE, TextManager.GetLanguage());
            Assert.Empty(Thrown());
        }
        finally
        {
            // The next tests start in the system's language.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SatelliteReign", DebugOptions.OptionsFileName));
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
