// Part of the engine stand-in: asset loading (plain: the stand-in has no packed assets, so asset bundles find nothing
// and Resources only what the host puts in; the operations are done at once).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	// A load that the engine would do in the background; here it is done when it is handed out.
	public class AsyncOperation : YieldInstruction
	{
		internal AsyncOperation() { }

		public bool isDone => true;
		public float progress => 1f;
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; }
	}

	public sealed class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) => null;
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest();
		public T[] LoadAllAssets<T>() where T : Object => new T[0];
		public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> ms_assets = new Dictionary<string, Object>();

		// What the build's Resources folders hold; the host puts in the prefabs that the game loads by name.
		public static void Add(string path, Object asset) => ms_assets[path] = asset;
		public static Object Load(string path) => path != null && ms_assets.TryGetValue(path, out Object o) && o ? o : null;
		public static T Load<T>(string path) where T : Object => Load(path) as T;
		// The assets of that type in the folder and below it.
		public static T[] LoadAll<T>(string path) where T : Object => ms_assets.Where(a => a.Key.StartsWith(path + "/") && a.Value is T && a.Value).Select(a => (T)a.Value).ToArray();

		// The objects the engine has in memory, active or not.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live(typeof(T)).ConvertAll(o => (T)o).ToArray();
	}

	public sealed class TextAsset : Object
	{
		public string text { get; internal set; } = "";
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public override string ToString() => text;
	}

	public sealed class Font : Object { }

	// A download (plain: there is no network; a file:// address is read from the disk). It is done when made, so a
	// coroutine that yields it goes on in the next frame.
	public sealed class WWW : System.IDisposable
	{
		public WWW(string url)
		{
			const string file = "file://";
			if (!url.StartsWith(file))
				error = "No network in the stand-in";
			else if (File.Exists(url.Substring(file.Length)))
				bytes = File.ReadAllBytes(url.Substring(file.Length));
			else
				error = "Couldn't open file " + url.Substring(file.Length);
		}

		public string error { get; }
		public byte[] bytes { get; }
		public void Dispose() { }
	}
}
