using System;
using System.IO;
using System.Runtime.CompilerServices;

// The options, saves and PlayerPrefs that the game writes under the local application data (and so
// under Application.persistentDataPath, which is worked out again at each use) go to a fresh folder of
// this test run, never to the user's own: XDG_DATA_HOME points there before any test runs.
static class TestDataFolder
{
    [ModuleInitializer]
    internal static void PointTheUserDataAtAFreshFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        };
    }
}
