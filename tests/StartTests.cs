/*
 * Starts the game from its loader and checks where it ends up: either the main menu's login, with
 * the loader and splash sequence gone, or a quit request after the quit on the system page is
 * confirmed in a single-player game.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    static bool LoginUp() => Menu != null && Menu.gameObject.activeInHierarchy && Menu.UserLoginUi.gameObject.activeInHierarchy;

    [Fact]
    public void TheGameStartsThroughTheLoaderAndTheSplashToTheMainMenusLogin()
    {
        int frames = Scenes.Run(3000, LoginUp, "LOGIN");
        Assert.True(LoginUp(), "the main menu's login is not up after " + frames + " frames");
        Assert.False(EngineLoop.QuitRequested);
        Assert.Null(GameObject.Find("Loader"));
        Assert.Null(GameObject.Find("SplashSequence(Clone)"));
        Assert.True(Menu.UserLoginUi.GameModePanelUi.IsVisible());
    }

    [Fact]
    public void TheSystemPagesQuitInAGameEndsTheProgram()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        // The condition never holds, so the run is ended only by its scripted steps, which go from
        // the menu to the quit's OK, or by the limit of 6000 frames.
        Scenes.Run(6000, () => false, "MENU", "SYSTEM", "QUIT", "BUTTON_OK");
        // The next test is a new start, whose statics start afresh.
        Manager.ApplicationQuitting = false;
        Assert.True(EngineLoop.QuitRequested);
        Assert.Empty(Thrown());
    }
}
