using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// An add-on of a mod: this assembly, copied into the game's mods folder, is the mod.
public class TestModPlugin : ISrPlugin
{
    internal static int ms_Initialized, ms_Updates;

    public void Initialize() => ms_Initialized++;

    public void Update() => ms_Updates++;

    public string GetName() => "TestMod";
}

// The chat, the achievements and the add-ons in a game started as the host does.
public class ChatAchievementsPluginsTests : GameTest
{
    [Fact]
    public void AMessageTypedInTheChatReachesTheHostsChatLogAndTheTerminalAnswersItsCommands()
    {
        // The user presses return, types into the chat's input field and presses return again.
        Scenes.Runner = GameRunner.GameType.MpLanHost;
        Scenes.Run(3000, PlayerUp, new string[0], new[] { "hello all" });
        Assert.True(PlayerUp());
        PressKey(KeyCode.Return);
        Assert.True(SRChat.IsChatting && SRChat.Get().m_InputField.text == "hello all");
        PressKey(KeyCode.Return);
        SRChatElement line = null;
        Assert.True(Until(() => (line = SRChat.Get().m_ChatPanel.GetComponentInChildren<SRChatElement>(true)) != null, 600), "nothing in the chat log");
        Assert.False(SRChat.IsChatting);
        Assert.Equal("\thello all", line.m_Chat.text);
        Assert.Contains(Manager.LocalPlayer.PlayerName + " : ", line.m_Label.text);

        // The terminal window, selected, takes the keys typed; its handler answers the commands.
        TextInputEvent terminal = UnityEngine.Object.FindObjectOfType<TextInputEvent>();
        EventSystem.current.SetSelectedGameObject(terminal.gameObject);
        Input.Type("help\r");
        Assert.True(Until(() => terminal.m_Text.text.Contains("help\nhelp     lists the commands\nwhoami   shows the user\n"), 600), terminal.m_Text.text);
        Input.Type("whoami\r");
        Assert.True(Until(() => terminal.m_Text.text.Contains("whoami\nuser\n"), 600), terminal.m_Text.text);
    }

    // The terminal loses the focus while its blinking cursor shows: what was typed stays.
    [Fact]
    public void WhatIsTypedInTheTerminalStaysWhenItIsDeselected()
    {
        StartWithTheLevel(null);
        TextInputEvent terminal = UnityEngine.Object.FindObjectOfType<TextInputEvent>();
        EventSystem.current.SetSelectedGameObject(terminal.gameObject);
        Input.Type("help");
        Assert.True(Until(() => terminal.m_InputFieldsOutputText.text == "help_", 60), terminal.m_InputFieldsOutputText.text);
        EventSystem.current.SetSelectedGameObject(null);
        Frames(10);
        Assert.Equal("help", terminal.m_InputFieldsOutputText.text);
    }

    [Fact]
    public void AnAgentHacksTheOnlyAtmWhichPaysIntoTheFundsAndAwardsItsAchievementOnceOnThePlatformsService()
    {
        // The achievements live as long as the program: this test starts with none unlocked.
        typeof(Manager).GetField("ms_Achievements", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        AgentAI agent = StartWithTheLevel(null, a => a.m_Stack.IsEmpty());
        ATM atm = Place("ATM", agent.transform.position + Vector3.forward, a =>
        {
            a.GetComponent<Hackable>().m_hackerLevelRequired = 0;
            a.GetComponent<Hackable>().m_TimeToRemainHacked = -1f;
            a.GetComponent<ATM>().m_ID = (int)ms_NextId;
            Point(a.GetComponent<BasicInteractable>(), agent.transform.position);
        }, typeof(UID), typeof(Hackable), typeof(BasicInteractable), typeof(ATM)).GetComponent<ATM>();
        MoneyManager money = Manager.GetMoneyManager();
        Assert.Equal(0f, money.CurrentBankSiphonTotal);

        agent.PushStateBasicInteract(atm.GetComponent<BasicInteractable>(), true, false, MoveType.RUN);
        Assert.True(Until(() => atm.m_IsHacked, 600), "the ATM is not hacked");
        Assert.True(money.CurrentBankSiphonTotal > 0f);
        // The money manager checks them all again, as on loading a game.
        money.AwardAchievements();
        Assert.Single(m_Log.ToString().Split('\n'), l => l.Contains("GOG:  UnlockAchievemnet ALL_ATMS_GAME"));
        Assert.Equal(" Achievements unlocked: 1", Manager.GetAchievements().GetDebug());
        float funds = money.GetCurrentFunds();
        Assert.True(Until(() => money.GetCurrentFunds() > funds, 1200), "no income");
    }

    [Fact]
    public void TheGamesOwnAddOnAndAModsAreLoadedAndUpdatedAndTheGameCountsAsModdedOnTheMainMenu()
    {
        string mod = Path.Combine(PluginManager.ModsFolder, "TestMod.dll");
        Directory.CreateDirectory(PluginManager.ModsFolder);
        File.Copy(typeof(TestModPlugin).Assembly.Location, mod, true);
        TestModPlugin.ms_Initialized = TestModPlugin.ms_Updates = 0;
        try
        {
            Scenes.Runner = GameRunner.GameType.SinglePlayer;
            Scenes.Run(3000, PlayerUp);
            Assert.Equal(new[] { "StressTest", "TestMod" }, Manager.GetPluginManager().LoadedPlugins.Select(p => p.Plugin.GetName()).OrderBy(n => n));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<StressTestRunner>());
            Assert.Equal(1, TestModPlugin.ms_Initialized);
            // The game calls its add-ons once a frame.
            int updates = TestModPlugin.ms_Updates;
            Scenes.Frame();
            Assert.Equal(updates + 1, TestModPlugin.ms_Updates);
            Assert.True(Manager.Modded);
            // The main menu's label tells it.
            Manager.GetUIManager().DoToggleMainMenu();
            Assert.True(Until(() => Menu.IsVisible()));
            Assert.Equal("(MODDED)", Menu.GetComponentInChildren<ModInfoUi>().GetComponent<UnityEngine.UI.Text>().text);
            Assert.Empty(Thrown());
        }
        finally
        {
            File.Delete(mod);
        }
    }
}
