/*
 * These tests drive the main menu and the in-game HUD with Scenes.Run, giving it a frame limit, a
 * stop condition and, where needed, buttons to press and text to type. They then check which
 * panels show, the user folders on disk, popups and the log. Tests that make user folders or
 * screenshots delete them at the end, so later runs don't find them.
 */
using System;
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    public override void Dispose()
    {
        base.Dispose();
        // The flag is static, so it would carry over into the next test unless it is put back
        // after the base cleanup.
        LoginPanelUi.MultiPlayer = false;
    }

    /// <summary>
    /// A row without item data is skipped rather than dereferenced; null means no listed user has
    /// that name.
    /// </summary>
    static ListElementUi<UserData> Row(string userName) =>
        UnityEngine.Object.FindObjectsOfType<ListElementUi<UserData>>().FirstOrDefault(row => row.GetItemData() != null && row.GetItemData().UserName == userName);

    [Fact]
    public void ANewUserTypedAndConfirmedGetsAFolderThatItsRowDeletes()
    {
        // Six hex digits of a new GUID make the name unique, so a folder left by an earlier run
        // can't satisfy the folder checks.
        string name = "New User " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Scenes.Run(3000, () => Menu != null && Menu.UserLoginUi.ConfigureUserPanelUi.IsVisible(), new[] { "LOGIN", "SINGLE", "NEW_USER", "CONFIRM" }, new[] { name });
        Assert.True(Menu.UserLoginUi.ConfigureUserPanelUi.IsVisible());
        Assert.False(Menu.UserLoginUi.UserNamePanel.IsVisible());
        Assert.True(SaveGame.UserFolderExists(name));

        Click(Menu.BackButton);
        Assert.True(Until(() => Row(name) != null));
        // The row's delete button is read by reflection from the public field m_DeleteButton on
        // the row's runtime type.
        Click(((PrefabButton)Row(name).GetType().GetField("m_DeleteButton").GetValue(Row(name))).Button);
        // Deleting first asks for confirmation in the input box; the folder goes only after OK.
        Assert.True(Until(() => Manager.GetUIManager().InputBoxUi.isActiveAndEnabled));
        Click(Manager.GetUIManager().InputBoxUi.OkButton);
        Assert.True(Until(() => Row(name) == null));
        Assert.False(SaveGame.UserFolderExists(name));
    }

    [Fact]
    public void HostingANewGameFromTheMenuClosesTheMenu()
    {
        Scenes.Run(3000, () => Menu != null && Menu.UserLoginUi.SelectUserPanel.IsVisible(), "LOGIN", "MULTIPLAYER");
        UserData user = new UserData("Host");
        user.UserConfiguration.UserColor = Color.red;
        user.UserConfiguration.Logo = "Logo";
        // The user is made here with a colour and logo and handed straight to the selection
        // handler, not picked from a listed row.
        Menu.UserLoginUi.OnItemSelected(user, Menu.UserLoginUi.SelectUserPanel.LoginUserListUi);
        Assert.True(Until(() => Menu.UserLoginUi.LoadMpPanelUi.IsVisible()));
        Click(Menu.UserLoginUi.LoadMpPanelUi.m_LoadButton.Button);
        Assert.True(Until(GameUp));
        Assert.True(Manager.GetNetworkManager().IsMultiplayerServer());
        Assert.False(Menu.IsVisible());
    }

    [Fact]
    public void TheCreditsFromTheMenuEndByThemselves()
    {
        bool shown = false;
        // shown latches with |=, so the run stops only after the credits have appeared and then
        // gone. For example, on a frame with credits shown is true but the second test is false;
        // once they are destroyed, both hold.
        Scenes.Run(6000, () => (shown |= UnityEngine.Object.FindObjectOfType<CreditsUi>() != null) && UnityEngine.Object.FindObjectOfType<CreditsUi>() == null, "LOGIN", "CREDITS");
        Assert.True(shown);
        Assert.Null(UnityEngine.Object.FindObjectOfType<CreditsUi>());
        Assert.False(Manager.IsPaused());
    }

    [Fact]
    public void TheHudShowsAnAutoSaveNoticeAndTheFundsThatFailed()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        Scenes.Run(3000, GameUp);
        Manager.ptr.AutoSave();
        // The offset is refused (false), yet the HUD still shows the amount with two decimals, as
        // asserted below.
        Assert.False(Manager.GetMoneyManager().OffsetFunds(-1e9f));
        Scenes.Frame();
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi>(), row => row.m_MessageText.text.Contains("AUTOSAVE"));
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UIHitText>(), hit => hit.GetComponent<Text>().text == "-1000000000.00");
        System.IO.Directory.Delete(SaveGame.GetUserFolder(SaveGame.CurrentUser.UserName), true);
    }

    [Fact]
    public void ACompletedGameRunsTheOutroAndTheCreditsAndLogsOutToTheLoginWhoseUsersAreListed()
    {
        string name = "Outro " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Scenes.Run(3000, GameUp, new[] { "LOGIN", "SINGLE", "NEW_USER", "CONFIRM", "COLOR", "LOGO", "INITIALIZE" }, new[] { name });
        // The story's last quest ends the game as complete (QBossBattleEnd).
        Manager.ptr.GameOver(true, true);
        bool outro = false, credits = false;
        // The non-short-circuit & updates every latch on every frame, so a frame where the outro
        // isn't yet seen still records the credits.
        Assert.True(Until(() => (outro |= GameObject.Find("Outro(Clone)") != null) & (credits |= UnityEngine.Object.FindObjectOfType<CreditsUi>() != null) & Menu.UserLoginUi.GameModePanelUi.IsVisible(), 6000));
        Assert.True(outro && credits);
        Assert.Null(SaveGame.CurrentUser);
        // The login is back on its first page, from which the user list opens.
        Click(Menu.UserLoginUi.GameModePanelUi.SinglePlayerButton);
        Assert.True(Until(() => Row(name) != null));
        Assert.Empty(Thrown());
        System.IO.Directory.Delete(SaveGame.GetUserFolder(name), true);
    }

    [Fact]
    public void TheReportBugAndScreenshotButtonsOfTheGameScreenAct()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        // Screenshots are found by their name pattern in the persistent data folder.
        Func<string[]> shots = () => System.IO.Directory.GetFiles(Application.persistentDataPath, "*_ScreenCapture_*.jpg");
        // The run ends once both actions show: a saved file and the log line of the opened link.
        Scenes.Run(3000, () => shots().Length > 0 && m_Log.ToString().Contains("Opening http"), "SCREENSHOT", "REPORT BUG");
        Assert.Single(shots());
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Assets.Scripts.ui.EventPopUp.EventPopUpListElementUi>(), row => row.m_MessageText.text.Contains("Screenshot taken"));
        Assert.Contains("Opening http", m_Log.ToString());
        Assert.Empty(Thrown());
        System.IO.File.Delete(shots()[0]);
    }
}
