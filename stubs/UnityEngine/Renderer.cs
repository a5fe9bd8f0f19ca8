// Part of the stand-in for the Unity engine: Renderer, holding its materials (nothing is drawn).
// `material`/`materials` give this renderer its own copies of the shared materials on first use, as Unity.
// bounds: the world box of the mesh of a MeshFilter on the same object (or of the SkinnedMeshRenderer's mesh),
// else a unit box at the transform, scaled by its lossy scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool[] instanced = new bool[0];
		bool m_enabled = true;
		bool m_castShadows = true;
		bool m_receiveShadows = true;
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool castShadows { get { return m_castShadows; } set { m_castShadows = value; } }
		public bool receiveShadows { get { return m_receiveShadows; } set { m_receiveShadows = value; } }

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set
			{
				if (m_materials.Length == 0)
				{
					m_materials = new Material[1];
					instanced = new bool[1];
				}
				m_materials[0] = value;
				instanced[0] = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set
			{
				m_materials = value != null ? (Material[])value.Clone() : new Material[0];
				instanced = new bool[m_materials.Length];
			}
		}

		public Material material
		{
			get
			{
				if (m_materials.Length == 0) sharedMaterial = new Material();
				return Instance(0);
			}
			set
			{
				sharedMaterial = value;
				instanced[0] = true;
			}
		}

		public Material[] materials
		{
			get
			{
				Material[] res = new Material[m_materials.Length];
				for (int i = 0; i < res.Length; i++) res[i] = Instance(i);
				return res;
			}
			set
			{
				sharedMaterials = value;
				for (int i = 0; i < instanced.Length; i++) instanced[i] = true;
			}
		}

		Material Instance(int i)
		{
			if (!instanced[i] && m_materials[i] != null)
			{
				Material m = new Material(m_materials[i]);
				m.name = m_materials[i].name + " (Instance)";
				m_materials[i] = m;
			}
			instanced[i] = true;
			return m_materials[i];
		}

		// the mesh whose bounds this renderer draws, if any
		internal virtual Mesh BoundsMesh()
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf != null ? mf.sharedMesh : null;
		}

		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Mesh mesh = BoundsMesh();
				if (mesh == null) return new Bounds(t.position, Abs(t.lossyScale));
				Bounds local = mesh.bounds;
				Vector3 c = local.center;
				Vector3 e = local.extents;
				Bounds res = new Bounds(t.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					res.Encapsulate(t.TransformPoint(c + corner));
				}
				return res;
			}
		}

		static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

		// the clone shares the source's materials and makes its own copies on first use
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			Renderer src = (Renderer)source;
			m_enabled = src.m_enabled;
			m_castShadows = src.m_castShadows;
			m_receiveShadows = src.m_receiveShadows;
			m_materials = (Material[])src.m_materials.Clone();
			instanced = new bool[m_materials.Length];
		}
	}
}
