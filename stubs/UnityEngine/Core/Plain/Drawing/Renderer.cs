// Part of the engine stand-in: Renderer and its kinds (plain: nothing is drawn; materials, colours and settings are
// kept as set; `material` gives the renderer its own copy of the shared material, as the engine does).
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_shared = new Material[0];
		bool m_instanced;
		readonly PropertyStore m_block = new PropertyStore();

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; } = true;
		/// <summary>
		/// Always a box of zero size at the transform's position, where Unity's bounds enclose the
		/// drawn mesh in world space.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public Material sharedMaterial
		{
			get => m_shared.Length > 0 ? m_shared[0] : null;
			set { m_shared = new Material[] { value }; m_instanced = false; }
		}
		public Material[] sharedMaterials => (Material[])m_shared.Clone();
		public Material material
		{
			get => materials.Length > 0 ? m_shared[0] : null;
			set { m_shared = new Material[] { value }; m_instanced = true; }
		}
		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_shared.Length; i++)
						if (m_shared[i] != null)
							m_shared[i] = new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" };
					m_instanced = true;
				}
				return (Material[])m_shared.Clone();
			}
			set { m_shared = (Material[])value.Clone(); m_instanced = true; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.m_props.CopyTo(m_block);
		public void GetPropertyBlock(MaterialPropertyBlock dest) => m_block.CopyTo(dest.m_props);
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public sealed class LineRenderer : Renderer
	{
		public bool useWorldSpace { get; set; } = true;

		/// <summary>
		/// The vertex count, positions, widths and colours are dropped here; Unity keeps them for
		/// drawing.
		/// </summary>
		public void SetVertexCount(int count) { }
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
		public void SetColors(Color start, Color end) { }
	}

	public sealed class ParticleSystemRenderer : Renderer { }

	// The legacy particle renderer.
	public sealed class ParticleRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}
