// Part of the engine stand-in: UnityEngine.SceneManagement. There are no scene files: the first scene (build index 0)
// is loaded at the start, and an additive load (Application.LoadLevelAdditiveAsync) adds the scene of that build
// index; a scene is named by its build index.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string m_name;

		public string name => m_name;
	}

	public static class SceneManager
	{
		static readonly List<Scene> ms_loaded = new List<Scene> { new Scene { m_name = "0" } };

		public static Scene GetSceneAt(int index) => index < ms_loaded.Count ? ms_loaded[index] : new Scene();

		internal static void LoadAdditive(int buildIndex) => ms_loaded.Add(new Scene { m_name = buildIndex.ToString() });

		internal static void ResetScenes()
		{
			ms_loaded.RemoveRange(1, ms_loaded.Count - 1);
		}
	}
}
