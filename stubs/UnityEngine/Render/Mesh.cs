// Stand-in for the engine's UnityEngine.Mesh, MeshFilter and CombineInstance (mesh data held in lists; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		List<Vector3> m_vertices = new List<Vector3>();
		List<Vector2> m_uv = new List<Vector2>();
		List<int[]> m_subMeshes = new List<int[]> { new int[0] };
		internal MeshFilter m_owner; // the filter whose instance this is (see MeshFilter.mesh)

		public Mesh() { }

		internal Mesh(Mesh source)
		{
			name = source.name;
			m_vertices.AddRange(source.m_vertices);
			m_uv.AddRange(source.m_uv);
			m_subMeshes = new List<int[]>(source.m_subMeshes);
		}

		public int vertexCount { get { return m_vertices.Count; } }

		public int subMeshCount
		{
			set
			{
				while (m_subMeshes.Count > value && m_subMeshes.Count > 0) m_subMeshes.RemoveAt(m_subMeshes.Count - 1);
				while (m_subMeshes.Count < value) m_subMeshes.Add(new int[0]);
			}
		}

		public void Clear()
		{
			m_vertices.Clear();
			m_uv.Clear();
			for (int i = 0; i < m_subMeshes.Count; i++) m_subMeshes[i] = new int[0];
		}

		public void SetVertices(List<Vector3> vertices) { m_vertices = new List<Vector3>(vertices); }

		// Only UV channel 0 is kept.
		public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_uv = new List<Vector2>(uvs); }

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh >= m_subMeshes.Count) subMeshCount = submesh + 1;
			m_subMeshes[submesh] = (int[])triangles.Clone();
		}

		// Replaces this mesh with the given meshes, each moved by its matrix when useMatrices is set.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var verts = new List<Vector3>();
			var uv = new List<Vector2>();
			var subs = new List<int[]>();
			var merged = new List<int>();
			foreach (var ci in combine)
			{
				var m = ci.mesh;
				if (m == null) continue;
				int offset = verts.Count;
				foreach (var v in m.m_vertices) verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
				for (int i = 0; i < m.m_vertices.Count; i++) uv.Add(i < m.m_uv.Count ? m.m_uv[i] : Vector2.zero);
				var tris = ci.subMeshIndex < m.m_subMeshes.Count ? m.m_subMeshes[ci.subMeshIndex] : new int[0];
				var moved = new int[tris.Length];
				for (int i = 0; i < tris.Length; i++) moved[i] = tris[i] + offset;
				if (mergeSubMeshes) merged.AddRange(moved); else subs.Add(moved);
			}
			if (mergeSubMeshes) subs.Add(merged.ToArray());
			m_vertices = verts;
			m_uv = uv;
			m_subMeshes = subs;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh { get { return m_mesh; } }

		// Like the engine: gives this filter its own copy of the shared mesh (or a new empty mesh), once.
		public Mesh mesh
		{
			get
			{
				if (m_mesh == null) m_mesh = new Mesh { m_owner = this };
				else if (m_mesh.m_owner != this) m_mesh = new Mesh(m_mesh) { name = m_mesh.name + " Instance", m_owner = this };
				return m_mesh;
			}
			set { m_mesh = value; if (value != null) value.m_owner = this; }
		}
	}
}
