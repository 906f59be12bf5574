using System;
using System.Reflection;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartTests : IDisposable
{
    public StartTests()
    {
        EngineLoop.Reset();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        DropHandlersOfDestroyedObjects();
    }

    // The game's static events outlive the objects that subscribed to them (some never unsubscribe, as they live
    // as long as the game): the next test must not call the objects that the start made and Reset destroyed.
    internal static void DropHandlersOfDestroyedObjects()
    {
        foreach (Type type in typeof(Manager).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters)
                continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsInitOnly || field.IsLiteral || !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    continue;
                Delegate handlers;
                try
                {
                    handlers = (Delegate)field.GetValue(null);
                }
                catch (TypeInitializationException)
                {
                    break;
                }
                if (handlers == null)
                    continue;
                foreach (Delegate handler in handlers.GetInvocationList())
                    if (handler.Target is UnityEngine.Object target && target == null)
                        handlers = Delegate.Remove(handlers, handler);
                field.SetValue(null, handlers);
            }
        }
    }

    static bool LoginUp()
    {
        MainMenuUi mainMenu = Manager.Exists() ? Manager.GetUIManager().GetMainMenuUi() : null;
        return mainMenu != null && mainMenu.gameObject.activeInHierarchy && mainMenu.UserLoginUi.gameObject.activeInHierarchy;
    }

    [Fact]
    public void TheGameStartsThroughTheLoaderAndTheSplashToTheMainMenusLogin()
    {
        int frames = Scenes.Run(3000, LoginUp, "LOGIN");
        Assert.True(LoginUp(), "the main menu's login is not up after " + frames + " frames");
        Assert.False(EngineLoop.QuitRequested);
        Assert.Null(GameObject.Find("Loader"));
        Assert.Null(GameObject.Find("SplashSequence(Clone)"));
        Assert.True(Manager.GetUIManager().GetMainMenuUi().UserLoginUi.GameModePanelUi.IsVisible());
    }

    static bool GameUp() => Manager.Exists() && Manager.ptr.GameInProgress && Manager.GetUIManager().GameUiVisible();

    [Fact]
    public void TheGameRunnerInSceneOneStartsASinglePlayerGameWithTheGameUiUp()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        try
        {
            int frames = Scenes.Run(3000, GameUp);
            Assert.True(GameUp(), "no game in progress with its UI after " + frames + " frames");
            Assert.True(UnityEngine.Networking.NetworkServer.active);
            Assert.True(Manager.LocalPlayer.isLocalPlayer);
            Assert.NotNull(Manager.GetSkillManager());
            Assert.NotNull(RelayBeaconManager.Get());
            Assert.False(Manager.GetUIManager().GetMainMenuUi().IsVisible());
            Assert.True(DebugOptions.Get().m_HideIntro);
        }
        finally
        {
            Scenes.Runner = null;
            UnityEngine.Networking.NetworkServer.Reset();
        }
    }
}
