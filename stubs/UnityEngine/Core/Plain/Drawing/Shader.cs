// Part of the engine stand-in: Shader, shader property ids and the global shader values (plain: nothing is drawn;
// a material or property block keeps what is set on it).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ms_ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> ms_shaders = new Dictionary<string, Shader>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public bool isSupported => true;

		public static int PropertyToID(string name)
		{
			lock (ms_ids)
			{
				if (!ms_ids.TryGetValue(name, out int id))
					ms_ids[name] = id = ms_ids.Count + 1;
				return id;
			}
		}

		// The stand-in has no shader assets: each name gives one shader object of that name.
		public static Shader Find(string name)
		{
			if (!ms_shaders.TryGetValue(name, out Shader s))
				ms_shaders[name] = s = new Shader { name = name };
			return s;
		}

		// Nothing is drawn and nothing reads the global values back.
		public static void SetGlobalTexture(string name, Texture value) { }
		public static void SetGlobalVector(string name, Vector4 value) { }
		public static void SetGlobalFloat(string name, float value) { }
		public static void SetGlobalColor(string name, Color value) { }
	}

	// The values of shader properties by id, as a material, a property block or the globals keep them.
	internal sealed class PropertyStore
	{
		readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void Set(int id, object value) => m_values[id] = value;
		public T Get<T>(int id) => m_values.TryGetValue(id, out object v) && v is T t ? t : default(T);
		public bool Has(int id) => m_values.ContainsKey(id);
		public void CopyTo(PropertyStore dest)
		{
			dest.m_values.Clear();
			foreach (KeyValuePair<int, object> kv in m_values)
				dest.m_values[kv.Key] = kv.Value;
		}
		public PropertyStore Copy()
		{
			PropertyStore c = new PropertyStore();
			CopyTo(c);
			return c;
		}
	}
}
