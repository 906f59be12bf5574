// Part of the engine stand-in: Mesh, MeshFilter and CombineInstance (the vertex data is kept and combined; nothing
// is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps vertex, normal and triangle arrays as copies, derives bounds from the vertices and
	/// joins meshes into one; MeshFilter clones its shared mesh on the first read of mesh.
	/// </summary>
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		int[] m_triangles = new int[0];

		public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])value.Clone(); }
		public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = (int[])value.Clone(); }
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_vertices[0], max = m_vertices[0];
			foreach (Vector3 v in m_vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>
		/// An empty body here, while the engine's Optimize reorders the mesh data for drawing.
		/// </summary>
		public void Optimize() { }

		// Puts the given meshes together into this one (as one submesh: the stand-in keeps no submeshes).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
			List<int> tris = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null)
					continue;
				int start = verts.Count;
				foreach (Vector3 v in c.mesh.m_vertices)
					verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
				foreach (Vector3 n in c.mesh.m_normals)
					norms.Add(useMatrices ? c.transform.MultiplyVector(n).normalized : n);
				foreach (int t in c.mesh.m_triangles)
					tris.Add(start + t);
			}
			m_vertices = verts.ToArray();
			m_normals = norms.ToArray();
			m_triangles = tris.ToArray();
			RecalculateBounds();
		}

		internal override Object CloneObject(Dictionary<Object, Object> map)
		{
			Mesh copy = (Mesh)base.CloneObject(map);
			copy.m_vertices = (Vector3[])m_vertices.Clone();
			copy.m_normals = (Vector3[])m_normals.Clone();
			copy.m_triangles = (int[])m_triangles.Clone();
			return copy;
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_own;

		public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_own = false; } }
		// As in the engine, `mesh` gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (!m_own && m_mesh != null)
					m_mesh = Instantiate(m_mesh);
				m_own = true;
				return m_mesh;
			}
			set { m_mesh = value; m_own = true; }
		}
	}
}
