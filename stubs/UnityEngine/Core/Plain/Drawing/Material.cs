// Part of the engine stand-in: Material and MaterialPropertyBlock (plain: nothing is drawn; the values set are
// kept by property id and read back).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal PropertyStore m_props = new PropertyStore();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			if (source == null)
				return;
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			m_props = source.m_props.Copy();
		}
		// The engine compiles the given shader source; the stand-in keeps a shader of no name.
		public Material(string contents) { shader = new Shader(); }

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

		/// <summary>
		/// Only values set on this material count here, while Unity asks whether the shader
		/// declares the property.
		/// </summary>
		public bool HasProperty(string name) => m_props.Has(Shader.PropertyToID(name));

		public void SetFloat(string name, float value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int id, float value) => m_props.Set(id, value);
		/// <summary>
		/// A property never set reads as default here (0, clear black or null), where Unity gives
		/// the shader's default value.
		/// </summary>
		public float GetFloat(string name) => m_props.Get<float>(Shader.PropertyToID(name));
		public void SetColor(string name, Color value) => m_props.Set(Shader.PropertyToID(name), value);
		public Color GetColor(string name) => m_props.Get<Color>(Shader.PropertyToID(name));
		public Color GetColor(int id) => m_props.Get<Color>(id);
		public void SetVector(string name, Vector4 value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetVector(int id, Vector4 value) => m_props.Set(id, value);
		public void SetMatrix(string name, Matrix4x4 value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetTexture(string name, Texture value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int id, Texture value) => m_props.Set(id, value);
		public Texture GetTexture(string name) => m_props.Get<Texture>(Shader.PropertyToID(name));
		public void SetTextureScale(string name, Vector2 value) => m_props.Set(Shader.PropertyToID(name + "_Scale"), value);
		public void SetTextureOffset(string name, Vector2 value) => m_props.Set(Shader.PropertyToID(name + "_Offset"), value);

		// No shader variants without drawing.
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }

		// Nothing is drawn: the pass is always ready.
		public bool SetPass(int pass) => true;

		internal override Object CloneObject(Dictionary<Object, Object> map)
		{
			Material copy = (Material)base.CloneObject(map);
			copy.m_props = m_props.Copy();
			return copy;
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly PropertyStore m_props = new PropertyStore();

		public void SetFloat(string name, float value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int id, float value) => m_props.Set(id, value);
		public void AddFloat(string name, float value) => SetFloat(name, value);
		public void SetColor(string name, Color value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetColor(int id, Color value) => m_props.Set(id, value);
		public void AddColor(string name, Color value) => SetColor(name, value);
		public void SetVector(string name, Vector4 value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetVector(int id, Vector4 value) => m_props.Set(id, value);
		public void AddVector(string name, Vector4 value) => SetVector(name, value);
		public void SetTexture(string name, Texture value) => m_props.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int id, Texture value) => m_props.Set(id, value);
		public void AddTexture(string name, Texture value) => SetTexture(name, value);
	}
}
