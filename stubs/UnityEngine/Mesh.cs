// Part of the stand-in for the Unity engine: Mesh, holding its arrays and bounds (nothing is drawn).
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		int[] m_triangles = new int[0];
		Bounds m_bounds;
		int m_subMeshCount;

		public Mesh()
		{
		}

		// the arrays are copied in and out, as Unity does
		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			// Any length is kept here, while Unity rejects a uv array whose length differs from
			// the vertex count.
			set { m_uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set
			{
				// Indices are not checked here, while Unity rejects triangles that point past the
				// vertices.
				m_triangles = value != null ? (int[])value.Clone() : new int[0];
				if (m_subMeshCount == 0) m_subMeshCount = 1;
			}
		}

		public int subMeshCount { get { return m_subMeshCount; } set { m_subMeshCount = value; } }
		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_triangles = new int[0];
			m_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				m_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			for (int i = 1; i < m_vertices.Length; i++) b.Encapsulate(m_vertices[i]);
			m_bounds = b;
		}
	}
}
