// Part of the stand-in for the Unity engine: MeshFilter. `mesh` gives this filter its own copy of the shared
// mesh on first use (a new empty mesh when there is none), as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh m_sharedMesh;
		bool instanced;

		public Mesh sharedMesh
		{
			get { return m_sharedMesh; }
			set
			{
				m_sharedMesh = value;
				instanced = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (!instanced || m_sharedMesh == null)
				{
					Mesh m;
					if (m_sharedMesh == null) { m = new Mesh(); }
					else
					{
						m = (Mesh)m_sharedMesh.CloneAsset();
						m.name = m_sharedMesh.name + " Instance";
					}
					m_sharedMesh = m;
					instanced = true;
				}
				return m_sharedMesh;
			}
			set
			{
				m_sharedMesh = value;
				instanced = true;
			}
		}

		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			m_sharedMesh = ((MeshFilter)source).m_sharedMesh;
			instanced = false;
		}
	}
}
