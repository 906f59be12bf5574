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
}
