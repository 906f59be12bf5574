// Part of the engine stand-in: UnityEngine.PlayerPrefs, kept in a file under Application.persistentDataPath;
// written on Save() and when the application quits.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> ms_values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		// One "key=value" a line, the key and value escaped so that they stay on their line.
		static Dictionary<string, string> Values
		{
			get
			{
				if (ms_values != null)
					return ms_values;
				ms_values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int eq = line.IndexOf('=');
						if (eq > 0)
							ms_values[Unescape(line.Substring(0, eq))] = Unescape(line.Substring(eq + 1));
					}
				return ms_values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\e");

		static string Unescape(string s) => s.Replace("\\e", "=").Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\\\", "\\");

		public static int GetInt(string key) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int r) ? r : 0;

		public static void SetInt(string key, int value) => Values[key] = value.ToString();

		public static void Save()
		{
			if (ms_values == null)
				return;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values)
				lines.Add(Escape(kv.Key) + "=" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}

		// Forgets what was read, so that the file is read again (for a clean start).
		internal static void Forget() => ms_values = null;
	}
}
