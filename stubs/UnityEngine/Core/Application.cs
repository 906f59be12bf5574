// Part of the engine stand-in: UnityEngine.Application; the paths are folders of this machine, Quit ends the frame loop.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Application
	{
		static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path.Replace('\\', '/');
		}

		public static string dataPath => Folder(Path.Combine(AppContext.BaseDirectory, "Data"));
		public static string streamingAssetsPath => Folder(Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets"));
		public static string persistentDataPath => Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DefaultCompany", "Game"));

		public static string unityVersion => "2017.4.0f1";
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		public static void Quit() => EngineLoop.Quit();

		// No browser here: the address is printed.
		public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
		// No screen here.
		public static void CaptureScreenshot(string filename) { }
		public static void CaptureScreenshot(string filename, int superSize) { }

		// The scene of that build index is added at once (there are no scene files to stream).
		public static AsyncOperation LoadLevelAdditiveAsync(int index)
		{
			SceneManager.LoadAdditive(index);
			return new AsyncOperation();
		}
	}
}
